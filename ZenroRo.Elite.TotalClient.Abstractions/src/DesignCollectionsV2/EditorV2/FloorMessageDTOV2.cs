#region Using Directives

using System.Diagnostics.CodeAnalysis;
using System.Text;

#endregion

namespace ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;

/// <summary>
/// Message representing floor (elevator) destinations.
/// </summary>
public record FloorMessageDTOV2 : MessageDTOV2
{
	/// <inheritdoc/>
	protected override Type EqualityContract => typeof(FloorMessageDTOV2);

	/// <summary>
	/// Name of the configurable floor string, usually number. For example: G, 12, P1.
	/// </summary>
	public string? FloorNameCar0 { get; init; }

	/// <summary>
	/// Index value of the floor order 0..n.
	/// </summary>
	public int FloorOrdinal { get; init; }

	/// <inheritdoc/>
	public FloorMessageDTOV2() { }

	#region Copy Constructor w/ Clone

	/// <summary>
	/// Copy constructor.
	/// </summary>
	/// <param name="original">Instance to copy.</param>
	[SetsRequiredMembers]
	protected FloorMessageDTOV2(FloorMessageDTOV2 original)
		: base(original)
	{
		// The base copy constructor has already copied the message fields; only the floor-specific
		// fields are copied here.
		FloorNameCar0 = original.FloorNameCar0;
		FloorOrdinal = original.FloorOrdinal;
	}

	#endregion

	#region Overrides

	/// <inheritdoc cref="object.ToString()"/>
	public override string ToString()
	{
		var builder = new StringBuilder();
		builder.Append("FloorMessageDTOV2");
		builder.Append(" { ");
		// Output looks like "FloorMessageDTOV2 { ..., FloorNameCar0 = 12, FloorOrdinal = 3 }".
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
		if (base.PrintMembers(builder))
			builder.Append(", ");
		builder.Append("FloorNameCar0 = ");
		builder.Append(FloorNameCar0);
		builder.Append(", FloorOrdinal = ");
		builder.Append(FloorOrdinal);
		return true;
	}

	#endregion

	#region Equality

	/// <inheritdoc cref="object.GetHashCode()"/>
	public override int GetHashCode()
	{
		// FloorOrdinal is part of the hash and of equality, so two messages with the same name but
		// different order are not equal.
		return (base.GetHashCode() * -1521134295 +
			EqualityComparer<string?>.Default.GetHashCode(FloorNameCar0)) * -1521134295 +
			EqualityComparer<int>.Default.GetHashCode(FloorOrdinal);
	}

	/// <inheritdoc/>
	public virtual bool Equals(FloorMessageDTOV2? other)
	{
		// A null FloorNameCar0 equals only another null name.
		return ReferenceEquals(this, other) ||
			base.Equals(other) &&
			EqualityComparer<string?>.Default.Equals(FloorNameCar0, other.FloorNameCar0) &&
			EqualityComparer<int>.Default.Equals(FloorOrdinal, other.FloorOrdinal);
	}

	#endregion
}
