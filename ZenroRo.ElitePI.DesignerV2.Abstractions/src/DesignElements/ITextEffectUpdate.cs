/*
 * Write-only counterpart that sets each text effect property separately.
 */
namespace ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;

public interface ITextEffectUpdate
{
    ColorDTO Color { set; }
    int Depth { set; }
    EffectDirection Direction { set; }
    EffectStyle Style { set; }
}
