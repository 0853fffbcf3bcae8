/*
 * Wraps a design key in a record; CreateFrom copies the key from any IDesignCompositeKey into a
 * new record.
 */
namespace ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;

public record DesignCompositeKeyDTOV2 : IDesignCompositeKey
{
    public static DesignCompositeKeyDTOV2 CreateFrom(IDesignCompositeKey dto)
    {
        return new DesignCompositeKeyDTOV2() { DesignKey = dto.DesignKey };
    }
    public required DesignKeyDTO DesignKey { get; init; }
}
