/*
 * A positional record with an integer width and height that compares by value.
 */
namespace ZenroRo.Drawing.Abstractions
{
    public record ResolutionDTO(int Width, int Height);
}
