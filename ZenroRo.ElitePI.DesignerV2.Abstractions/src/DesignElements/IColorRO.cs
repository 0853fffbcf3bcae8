/*
 * Read-only colour view, giving alpha, blue, green and red as bytes.
 */
namespace ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;

public interface IColorRO
{
    byte A { get; }
    byte B { get; }
    byte G { get; }
    byte R { get; }
}
