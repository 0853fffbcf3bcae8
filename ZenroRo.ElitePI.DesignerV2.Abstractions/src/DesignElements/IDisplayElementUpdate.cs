/*
 * Write-only side of a display element, where text is set as a plain string array.
 */
namespace ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;

public interface IDisplayElementUpdate
{
    DisplayElementTypes DisplayElementType { set; }
    FontDTO Font { set; }
    FontEffectsDTO Effects { set; }
    MediaDTO Media { set; }
    string[] Text { set; }
}
