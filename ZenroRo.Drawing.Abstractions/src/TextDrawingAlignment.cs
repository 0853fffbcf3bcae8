/*
 * Alignment choices for drawn text: Left, Right or Center.
 */
namespace ZenroRo.Drawing.Abstractions;

public enum TextDrawingAlignment
{
    Left,
    Right,
    Center
}
