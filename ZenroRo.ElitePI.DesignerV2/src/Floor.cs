using ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;

namespace ZenroRo.ElitePI.DesignerV2;

/// <summary>
/// A floor on a design
/// </summary>
public record Floor
{
    /// <summary>
    /// Name of the floor
    /// </summary>
    public string Name { get; init; } = null!;

    /// <summary>
    /// Ordinal position of the floor
    /// </summary>
    public int Ordinal { get; init; }

    /// <summary>
    /// Return an DTO type from this light-bone type
    /// </summary>
    /// <returns></returns>
    public FloorDTO AsDTO()
    {
        // Copies only the name and ordinal, so a floor survives a round trip through FloorDTO
        // unchanged.
        return new FloorDTO { Name = Name, Ordinal = Ordinal };
    }

    /// <summary>
    /// Create a light bone from a DTO type
    /// </summary>
    /// <param name="dto"></param>
    /// <returns></returns>
    public static Floor FromDTO(FloorDTO dto)
    {
        // No null check on the DTO; a null name is carried over as is, even though Name is
        // declared non-nullable.
        return new Floor
        {
            Name = dto.Name,
            Ordinal = dto.Ordinal,
        };
    }
}
