/*
 * Horizontal text alignment, where the upper-case names are aliases for the same three values.
 */
namespace ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;

public enum TextAlignment
{
    Left = 0,
    Right = 1,
    Center = 2,
    LEFT = Left,
    RIGHT = Right,
    CENTER = Center,
}
