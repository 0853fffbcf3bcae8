/*
 * Read-only text effects: an alignment plus a highlight effect and a shadow effect.
 */
namespace ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;

public interface IFontEffectsRO
{
    TextAlignment Alignment { get; }
    TextEffectDTO Highlight { get; }
    TextEffectDTO Shadow { get; }
}
