namespace ZenroRo.Drawing.Abstractions;
/// <summary>
/// Normal is zero, so a new TextEffect starts with this style.
/// </summary>
public enum TextEffectStyle
{
    Normal,
    Real,
    Extrude,
    Graduated,
    // Names the callers use: the plain style, and the effects the renderer and the design's
    // EffectStyle map onto.
    None = Normal,
    none = Normal,
    NORMAL = Normal,
    Gradient = Graduated,
    Shadow = 4,
    Border = 5,
    Fill = 6,
    SolidOpaque = 7,
    OutlineLowQuality = 8
}
