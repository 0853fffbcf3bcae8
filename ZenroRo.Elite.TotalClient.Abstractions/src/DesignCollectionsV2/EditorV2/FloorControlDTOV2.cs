#region Using Directives

using System.Diagnostics.CodeAnalysis;
using System.Text;

using ZenroRo.Core.Tools.Collections;
using ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;

#endregion

namespace ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;

/// <summary>
/// Represents a "floor control" containing visible floor/elevator cars used to determine the floor
/// destinations in a building.
/// </summary>
public record FloorControlDTOV2 : ControlDTOV2
{
	/// <summary>
	/// Floors associated with this control.
	/// </summary>
	public ValueList<FloorDTO> Floors = new ValueList<FloorDTO>();

	/// <summary>
	/// Gets the URL of the preview text.
	/// </summary>
	public string PreviewTextURL { get; init; } = string.Empty;

	/// <inheritdoc/>
	protected override Type EqualityContract => typeof(FloorControlDTOV2);

	/// <summary>
	/// Default constructor.
	/// </summary>
	public FloorControlDTOV2() { }

	#region Copy Constructor w/ Clone

	/// <summary>
	/// Copy constructor.
	/// </summary>
	/// <param name="original">Instance to copy.</param>
	[SetsRequiredMembers]
	protected FloorControlDTOV2(FloorControlDTOV2 original)
		: base(original)
	{
		// Floors is a public field rather than an init property, so it can be replaced after
		// construction; the copy shares the same list object.
		Floors = original.Floors;
		PreviewTextURL = original.PreviewTextURL;
	}

	#endregion

	#region Overrides

	/// <inheritdoc cref="object.ToString()"/>
	public override string ToString()
	{
		var builder = new StringBuilder();
		builder.Append("FloorControlDTOV2");
		builder.Append(" { ");
		if (PrintMembers(builder))
			builder.Append(' ');
		builder.Append('}');
		return builder.ToString();
	}

	/// <summary>
	/// Prints member details.
	/// </summary>
	/// <param name="builder">Builder to accumulate results.</param>
	protected override bool PrintMembers(StringBuilder builder)
	{
		// Base members print first; the comma is added only when the base printed something.
		if (base.PrintMembers(builder))
			builder.Append(", ");
		builder.Append("Floors = ");
		builder.Append(Floors);
		builder.Append(", PreviewTextURL = ");
		builder.Append(PreviewTextURL);
		return true;
	}

	#endregion

	#region Equality

	/// <inheritdoc cref="object.GetHashCode()"/>
	public override int GetHashCode()
	{
		// Extends the base hash with Floors and PreviewTextURL. Keep these in step with Equals.
		return (base.GetHashCode() * -1521134295 +
			EqualityComparer<ValueList<FloorDTO>>.Default.GetHashCode(Floors)) * -1521134295 +
			EqualityComparer<string>.Default.GetHashCode(PreviewTextURL);
	}

	/// <inheritdoc/>
	public virtual bool Equals(FloorControlDTOV2? other)
	{
		// Base Equals handles null and the type check; ValueList decides how the floor lists are
		// compared.
		return ReferenceEquals(this, other) ||
			base.Equals(other) &&
			EqualityComparer<ValueList<FloorDTO>>.Default.Equals(Floors, other.Floors) &&
			EqualityComparer<string>.Default.Equals(PreviewTextURL, other.PreviewTextURL);
	}

	#endregion
}
