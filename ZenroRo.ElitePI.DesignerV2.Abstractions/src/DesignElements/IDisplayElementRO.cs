/*
 * Read-only contents of a display element: its kind, font, effects, media and lines of text. Text
 * is read as a ValueList, but the update side sets it as an array.
 */
using ZenroRo.Core.Tools.Collections;

namespace ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;

public interface IDisplayElementRO
{
    DisplayElementTypes DisplayElementType { get; }
    FontDTO Font { get; }
    FontEffectsDTO Effects { get; }
    MediaDTO Media { get; }
    ValueList<string> Text { get; }
}
