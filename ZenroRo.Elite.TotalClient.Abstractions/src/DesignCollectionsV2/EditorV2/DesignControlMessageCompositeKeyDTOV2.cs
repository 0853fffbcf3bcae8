#region Using Directives

using System.Diagnostics.CodeAnalysis;
using System.Text;

#endregion

namespace ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;

/// <summary>
/// Composite key data transfer object for a design, control, and message.
/// </summary>
public record DesignControlMessageCompositeKeyDTOV2 : DesignControlCompositeKeyDTOV2, IDesignControlMessageCompositeKey
{
	/// <inheritdoc/>
	protected override Type EqualityContract => typeof(DesignControlMessageCompositeKeyDTOV2);

	/// <summary>
	/// Key of the message.
	/// </summary>
	public required MessageKeyDTO MessageKey { get; init; }

	/// <summary>
	/// Default instance info.
	/// </summary>
	public new static DesignControlMessageCompositeKeyDTOV2 Default => new()
		{
			DesignKey = DesignKeyDTO.Default,
			ControlKey = ControlKeyDTO.Default,
			MessageKey = MessageKeyDTO.Default
		};

	/// <summary>
	/// Create a dto from the interface <paramref name="dto"/> values.
	/// </summary>
	/// <param name="dto">Dto implementation.</param>
	public static new DesignControlMessageCompositeKeyDTOV2 CreateFrom(
		IDesignControlMessageCompositeKey dto)
	{
		// Copies each key from the interface, so any implementation can be turned into this
		// record; the new instance holds the same key objects as the source.
		return new DesignControlMessageCompositeKeyDTOV2
			{
				ControlKey = dto.ControlKey,
				DesignKey = dto.DesignKey,
				MessageKey = dto.MessageKey
			};
	}

	/// <summary>
	/// Default constructor.
	/// </summary>
	public DesignControlMessageCompositeKeyDTOV2() { }

	#region Copy Constructor w/ Clone

	/// <summary>
	/// Copy constructor.
	/// </summary>
	/// <param name="original">Instance to copy.</param>
	[SetsRequiredMembers]
	protected DesignControlMessageCompositeKeyDTOV2(DesignControlMessageCompositeKeyDTOV2 original)
		: base(original)
	{
		// The design and control keys are copied by the base copy constructor; only the message
		// key is added here. The compiler-generated clone used by "with" relies on this
		// constructor.
		MessageKey = original.MessageKey;
	}

	#endregion

	#region Overrides

	/// <inheritdoc cref="object.ToString()"/>
	public override string ToString()
	{
		var builder = new StringBuilder();
		builder.Append("DesignControlMessageCompositeKeyDTOV2");
		builder.Append(" { ");
		// A space is added before the closing brace only when members were printed, giving output
		// like "DesignControlMessageCompositeKeyDTOV2 { ...MessageKey = ... }".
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
		// The separator is written only when the base printed members, so no leading comma
		// appears.
		if (base.PrintMembers(builder))
			builder.Append(", ");
		builder.Append("MessageKey = ");
		builder.Append(MessageKey);
		return true;
	}

	#endregion

	#region Equality

	/// <inheritdoc cref="object.GetHashCode()"/>
	public override int GetHashCode()
	{
		// Folds the message key into the base hash. Equal keys must give equal hashes, so any
		// member added to Equals must be added here too.
		return base.GetHashCode() * -1521134295 +
			EqualityComparer<MessageKeyDTO>.Default.GetHashCode(MessageKey);
	}

	/// <inheritdoc/>
	public virtual bool Equals(DesignControlMessageCompositeKeyDTOV2? other)
	{
		// Base Equals checks for null and compares the equality contract, so a key of a derived
		// type never equals this type; only then is the message key compared.
		return
			ReferenceEquals(this, other) ||
			base.Equals(other) &&
			EqualityComparer<MessageKeyDTO>.Default.Equals(MessageKey, other.MessageKey);
	}

	#endregion
}
