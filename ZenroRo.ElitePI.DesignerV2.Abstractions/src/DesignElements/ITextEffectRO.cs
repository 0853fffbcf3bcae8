/*
 * Read-only text effect: colour, integer depth, direction and effect style.
 */
namespace ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;

public interface ITextEffectRO
{
    ColorDTO Color { get; }
    int Depth { get; }
    EffectDirection Direction { get; }
    EffectStyle Style { get; }
}
