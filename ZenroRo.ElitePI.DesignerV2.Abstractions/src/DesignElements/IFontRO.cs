/*
 * Read-only font: colour, face name, integer size and style flags that can be combined.
 */
namespace ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;

public interface IFontRO
{
    ColorDTO Color { get; }
    string Face { get; }
    int Size { get; }
    DesignFontStyle Style { get; }
}
