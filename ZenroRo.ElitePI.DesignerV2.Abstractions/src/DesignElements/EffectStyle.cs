namespace ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;

/// <summary>
/// Explicit numbers keep stored designs stable; do not renumber existing members.
/// </summary>
public enum EffectStyle
{
    Normal = 0,
    Real = 1,
    Extrude = 2,
    Graduated = 3,
    // The outline effects that the drawing side renders.
    Shadow = 4,
    Border = 5,
    Fill = 6
}
