/*
 * Bit flags for font styles; Regular, Normal and normal all equal 0.
 */
namespace ZenroRo.Drawing.Abstractions;

[Flags]
public enum FontDrawingStyle
{
    Regular = 0,
    Normal = Regular,
    normal = Regular,
    Bold = 1,
    Italic = 2,
    BoldItalic = Bold | Italic,
    Underline = 4
}
