/*
 * Immutable point record with Left and Top coordinates and a readable ToString.
 */
namespace ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;

public record PointDTO : IPoint
{
    protected PointDTO(PointDTO original) {
        Left = original.Left;
        Top = original.Top;
    }
    public PointDTO() { }
    public int Left { get; init; }
    public int Top { get; init; }
    public override string ToString()
    {
        // For Left 3 and Top 4 this gives "Point: (3,4)".
        return $"Point: ({Left},{Top})";
    }
}
