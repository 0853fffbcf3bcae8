/*
 * A position given by left and top integers that are fixed once initialised.
 */
namespace ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;

public interface IPoint
{
    int Left { get; init; }
    int Top { get; init; }
}
