/*
 * Immutable text effect record: Color must be given in every initializer, and the other members
 * default to zero values.
 */
namespace ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;

public record TextEffectDTO: ITextEffectRO
{
    public required ColorDTO Color { get; init; }
    public int Depth { get; init; }
    public EffectDirection Direction { get; init; }
    public EffectStyle Style { get; init; }

    /// <summary>
    /// Shared plain effect: the default colour, zero depth, no direction and the normal style.
    /// </summary>
    public static TextEffectDTO Default = new TextEffectDTO
    {
        Color = ColorDTO.Default,
        Depth = 0,
        Direction = EffectDirection.None,
        Style = EffectStyle.Normal,
    };
}
