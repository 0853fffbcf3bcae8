/*
 * Immutable rectangle record holding position and size, usable as both an IPoint and an ISize.
 */
using System.Diagnostics.CodeAnalysis;

namespace ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;

public record RectDTO : IPoint, ISize
{
    protected RectDTO(RectDTO original) {
        Height = original.Height;
        Left = original.Left;
        Top = original.Top;
        Width = original.Width;

    }
    public RectDTO() { }

    public int Height { get; init; }
    public int Left { get; init; }
    public int Top { get; init; }
    public int Width { get; init; }

    public override string ToString()
    {
        // For Left 10, Top 20, Width 30 and Height 40 this gives "Rect: (10,20) -> (40,60) size
        // W:30,H:40".
        return $"Rect: ({Left},{Top}) -> ({Left+Width},{Top+Height}) size W:{Width},H:{Height}";
    }

    /// <summary>
    /// Copies only the size and places the rectangle at (0,0).
    /// </summary>
    public static RectDTO CreateFrom(ISize size) => new RectDTO
    {
        Height = size.Height,
        Width = size.Width,
        Left = 0,
        Top = 0
    };

}
