/*
 * A record with init-only integer Height and Width, both 0 when unset.
 */
namespace ZenroRo.Drawing.Abstractions;
public record Size
{
    public int Height { get; init; }
    public int Width { get; init; }
}
