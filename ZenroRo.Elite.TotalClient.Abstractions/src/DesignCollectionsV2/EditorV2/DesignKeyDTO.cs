#region Using Directives

using System.Text;

#endregion

namespace ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;

/// <summary>
/// A design's key.
/// </summary>
/// <param name="DesignCollectionUUID">Key to the design collection.</param>
/// <param name="DesignCollectionHash">Hash fo the design collection.</param>
public record DesignKeyDTO(
	string DesignCollectionUUID,
	string DesignCollectionHash)
	: IDesignKey
{
	/// <inheritdoc/>
	protected virtual Type EqualityContract => typeof(DesignKeyDTO);

	/// <summary>
	/// Default instance.
	/// </summary>
	public static DesignKeyDTO Default => new DesignKeyDTO(string.Empty, string.Empty);

	#region Copy Constructor w/ Clone

	/// <summary>
	/// Copy constructor.
	/// </summary>
	/// <param name="original">Instance to copy.</param>
	protected DesignKeyDTO(DesignKeyDTO original)
	{
		// The positional properties are set here because this explicit copy constructor replaces
		// the generated one.
		DesignCollectionUUID = original.DesignCollectionUUID;
		DesignCollectionHash = original.DesignCollectionHash;
	}

	#endregion

	#region Overrides

	/// <inheritdoc cref="object.ToString()"/>
	public override string ToString()
	{
		// Gives a compact form, e.g. "abc/123" for UUID "abc" and hash "123"; Default prints as a
		// lone "/". PrintMembers is not used by this override.
		return DesignCollectionUUID + "/" + DesignCollectionHash;
	}

	/// <summary>
	/// Prints member details.
	/// </summary>
	/// <param name="builder">Builder to accumulate results.</param>
	protected virtual bool PrintMembers(StringBuilder builder)
	{
		builder.Append("DesignCollectionUUID = ");
		builder.Append(DesignCollectionUUID);
		builder.Append(", DesignCollectionHash = ");
		builder.Append(DesignCollectionHash);
		return true;
	}

	#endregion

	#region Equality

	/// <inheritdoc cref="object.GetHashCode()"/>
	public override int GetHashCode()
	{
		// Same hash scheme as the other records: multiply, then add each member in turn. A null
		// string hashes to zero.
		int hash = EqualityComparer<Type>.Default.GetHashCode(EqualityContract) * -1521134295;
		hash = (hash + EqualityComparer<string?>.Default.GetHashCode(DesignCollectionUUID)) * -1521134295;
		return hash + EqualityComparer<string?>.Default.GetHashCode(DesignCollectionHash);
	}

	/// <inheritdoc/>
	public virtual bool Equals(DesignKeyDTO? other)
	{
		// Two keys are equal only when the types match exactly and both the UUID and hash strings
		// match, using ordinal comparison.
		return ReferenceEquals(this, other) ||
			(other is not null) &&
			(EqualityContract == other.EqualityContract) &&
			EqualityComparer<string?>.Default.Equals(DesignCollectionUUID, other.DesignCollectionUUID) &&
			EqualityComparer<string?>.Default.Equals(DesignCollectionHash, other.DesignCollectionHash);
	}

	#endregion
}
