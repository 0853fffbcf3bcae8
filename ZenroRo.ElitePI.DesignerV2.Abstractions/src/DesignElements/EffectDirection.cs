/*
 * Eight directions clockwise from Up, with None as zero, for text effects.
 */
namespace ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;

public enum EffectDirection
{
    None = 0,
    Up = 1,
    UpRight = 2,
    Right = 3,
    DownRight = 4,
    Down = 5,
    DownLeft = 6,
    Left = 7,
    UpLeft = 8
}
