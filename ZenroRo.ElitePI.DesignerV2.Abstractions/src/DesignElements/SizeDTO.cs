/*
 * Immutable size record. For width 640 and height 480, ToString gives "Size: 640x480".
 */
namespace ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;

public record SizeDTO(): ISize
{
    public int Width { get; init; }
    public int Height { get; init; }

    public override string ToString()
    {
        return $"Size: {Width}x{Height}";
    }
}
