/*
 * Extends the design key with a control key, so a control is addressed by both.
 */
namespace ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;

public record DesignControlCompositeKeyDTOV2 : DesignCompositeKeyDTOV2, IDesignControlCompositeKey
{
    public required ControlKeyDTO ControlKey { get; init; }
    /// <summary>
    /// Default pairs the default design key with control ordinal 0.
    /// </summary>
    public static DesignControlCompositeKeyDTOV2 Default => new DesignControlCompositeKeyDTOV2()
    {
        DesignKey = DesignKeyDTO.Default,
        ControlKey = ControlKeyDTO.Default,
    };
    /// <summary>
    /// CreateFrom copies both keys from any IDesignControlCompositeKey into a new record.
    /// </summary>
    public static DesignControlCompositeKeyDTOV2 CreateFrom(IDesignControlCompositeKey dto)
    {
        return new DesignControlCompositeKeyDTOV2()
        {
            ControlKey = dto.ControlKey,
            DesignKey = dto.DesignKey,
        };
    }
}
