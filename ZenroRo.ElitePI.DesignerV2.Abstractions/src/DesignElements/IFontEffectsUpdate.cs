/*
 * Write-only counterpart that sets alignment, highlight and shadow for font effects.
 */
namespace ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;

public interface IFontEffectsUpdate
{
    TextAlignment Alignment { set; }
    TextEffectDTO Highlight { set; }
    TextEffectDTO Shadow { set; }
}
