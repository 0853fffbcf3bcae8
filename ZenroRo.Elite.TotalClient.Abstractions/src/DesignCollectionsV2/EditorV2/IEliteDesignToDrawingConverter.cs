/*
 * Maps design element types from the designer abstractions onto drawing library types, one method
 * for each type, and computes X and Y offsets from an effect direction and a depth.
 */
using ZenroRo.Drawing.Abstractions;
using ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;

namespace ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;

public interface IEliteDesignToDrawingConverter
{
    TextDrawingAlignment MapEliteAlignment(TextAlignment align);
    ColorARBG MapEliteColorToDrawColor(ColorDTO eliteColor);
    TextEffectStyle MapEliteEffectStyle(EffectStyle effectStyle);
    FontDrawingStyle MapEliteFontStyle(DesignFontStyle style);
    int MapXOffset(EffectDirection direction, int depth);
    int MapYOffset(EffectDirection direction, int depth);
}
