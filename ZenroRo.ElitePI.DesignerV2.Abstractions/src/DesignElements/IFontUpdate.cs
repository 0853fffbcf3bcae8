/*
 * Write-only counterpart that sets each font property of the read-only font view.
 */
namespace ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;

public interface IFontUpdate
{
    ColorDTO Color { set; }
    string Face { set; }
    int Size { set; }
    DesignFontStyle Style { set; }
}
