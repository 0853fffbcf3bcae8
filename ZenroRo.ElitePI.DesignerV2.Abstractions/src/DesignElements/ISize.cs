/*
 * A size given as integer height and width that are fixed once initialised.
 */
namespace ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;

public interface ISize
{
    int Height { get; init; }
    int Width { get; init; }
}
