/*
 * Holds one design as an immutable record: a required key, an optional resolution, background
 * media and name, and lists of controls and floors. The copy constructor, ToString, PrintMembers,
 * GetHashCode and Equals are written out by hand, and each one covers the same six members.
 * Equality and hashing both start from EqualityContract, so a derived record that overrides it is
 * never equal to a plain DesignDTOV2.
 */
#region Using Directives

using System.Diagnostics.CodeAnalysis;
using System.Text;

using ZenroRo.Core.Tools.Collections;
using ZenroRo.Elite.TotalClient.Abstractions.CommonV2;
using ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;

#endregion

namespace ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;

/// <summary>
/// A design.
/// </summary>
public record DesignDTOV2 : IDesignCompositeKey
{
	/// <inheritdoc/>
	protected virtual Type EqualityContract => typeof(DesignDTOV2);

	/// <summary>
	/// Marked required, so object initializers must set it; the copy constructor is marked
	/// SetsRequiredMembers because it assigns it from the original.
	/// </summary>
	public required DesignKeyDTO DesignKey { get; init; }

	/// <summary>
	/// Gets the resolution of the design panel.
	/// </summary>
	public ResolutionDTOV2? Resolution { get; init; }

	/// <summary>
	/// Design background info.
	/// </summary>
	public MediaDTOV2? Background { get; init; }
	
	/// <summary>
	/// List of controls in the current design.
	/// </summary>
	public ValueList<ControlDTOV2> Controls { get; init; } = new ValueList<ControlDTOV2>();

	/// <summary>
	/// List of floors in the current design.
	/// </summary>
	public ValueList<FloorDTO> Floors { get; init; } = new ValueList<FloorDTO>();

	/// <summary>
	/// Name of design.
	/// </summary>
	public string? Name { get; init; }

	/// <summary>
	/// Default constructor.
	/// </summary>
	public DesignDTOV2() { }

	#region Copy Constructor w/ Clone

	/// <summary>
	/// Copy constructor.
	/// </summary>
	/// <param name="original">Instance to copy.</param>
	[SetsRequiredMembers]
	protected DesignDTOV2(DesignDTOV2 original)
	{
		// A member added to the record has to be added here, in PrintMembers, in GetHashCode and
		// in Equals, or copies, output and equality will drift apart.
		DesignKey = original.DesignKey;
		Resolution = original.Resolution;
		Background = original.Background;
		Controls = original.Controls;
		Floors = original.Floors;
		Name = original.Name;
	}

	#endregion

	#region Overrides

	/// <inheritdoc cref="object.ToString()"/>
	public override string ToString()
	{
		var builder = new StringBuilder();
		builder.Append("DesignDTOV2");
		builder.Append(" { ");
		// PrintMembers always returns true here, so a space goes before the closing brace, giving
		// for example "DesignDTOV2 { DesignKey = uuid/hash, Resolution = , ... }", where a null
		// member prints as nothing.
		if (PrintMembers(builder))
			builder.Append(' ');
		builder.Append('}');
		return builder.ToString();
	}

	/// <summary>
	/// Prints member details.
	/// </summary>
	/// <param name="builder">Builder to accumulate results.</param>
	protected virtual bool PrintMembers(StringBuilder builder)
	{
		// Returning true tells derived overrides that members were written, so they append ", "
		// before their own.
		builder.Append("DesignKey = ");
		builder.Append(DesignKey);
		builder.Append(", Resolution = ");
		builder.Append(Resolution);
		builder.Append(", Background = ");
		builder.Append(Background);
		builder.Append(", Controls = ");
		builder.Append(Controls);
		builder.Append(", Floors = ");
		builder.Append(Floors);
		builder.Append(", Name = ");
		builder.Append(Name);
		return true;
	}

	#endregion

	#region Equality

	/// <inheritdoc cref="object.GetHashCode()"/>
	public override int GetHashCode()
	{
		// Each step multiplies the running hash by -1521134295 and adds the next member's hash, so
		// the member order matters.
		return (((((
			EqualityComparer<Type>.Default.GetHashCode(EqualityContract) * -1521134295 +
			EqualityComparer<DesignKeyDTO>.Default.GetHashCode(DesignKey)) * -1521134295 +
			EqualityComparer<ResolutionDTOV2?>.Default.GetHashCode(Resolution)) * -1521134295 +
			EqualityComparer<MediaDTOV2?>.Default.GetHashCode(Background)) * -1521134295 +
			EqualityComparer<ValueList<ControlDTOV2>>.Default.GetHashCode(Controls)) * -1521134295 +
			EqualityComparer<ValueList<FloorDTO>>.Default.GetHashCode(Floors)) * -1521134295 +
			EqualityComparer<string?>.Default.GetHashCode(Name);
	}

	/// <inheritdoc/>
	public virtual bool Equals(DesignDTOV2? other)
	{
		// Members are compared in declaration order and stop at the first mismatch; a null member
		// matches only null.
		return ReferenceEquals(this, other) ||
			(other is not null) &&
			(EqualityContract == other.EqualityContract) &&
			EqualityComparer<DesignKeyDTO>.Default.Equals(DesignKey, other.DesignKey) &&
			EqualityComparer<ResolutionDTOV2?>.Default.Equals(Resolution, other.Resolution) &&
			EqualityComparer<MediaDTOV2?>.Default.Equals(Background, other.Background) &&
			EqualityComparer<ValueList<ControlDTOV2>>.Default.Equals(Controls, other.Controls) &&
			EqualityComparer<ValueList<FloorDTO>>.Default.Equals(Floors, other.Floors) &&
			EqualityComparer<string?>.Default.Equals(Name, other.Name);
	}

	#endregion
}
