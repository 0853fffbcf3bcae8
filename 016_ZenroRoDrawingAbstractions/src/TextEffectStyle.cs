namespace ZenroRo.Drawing.Abstractions;
/// <summary>
/// Normal is zero, so a new TextEffect starts with this style.
/// </summary>
public enum TextEffectStyle
{
    Normal,
    Real,
    Extrude,
    Graduated
}
