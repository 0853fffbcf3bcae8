namespace ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;

/// <summary>
/// Values are distinct bits so styles combine, for example Bold | Italic is 3.
/// </summary>
[Flags]
public enum DesignFontStyle
{
    Normal = 0,
    Bold = 1,
    Italic = 2,
    Underline = 4,
    // Names the design model and screens use for the same bits.
    Regular = Normal,
    NONE = Normal,
    BOLD = Bold,
    ITALIC = Italic,
    UNDERLINE = Underline
}
