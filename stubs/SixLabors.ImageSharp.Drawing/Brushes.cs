// Stand-in for SixLabors.ImageSharp.Drawing (not to use here): brushes and pens as Skia paints.
using SixLabors.ImageSharp.PixelFormats;
using SkiaSharp;

namespace SixLabors.ImageSharp.Drawing.Processing;

/// <summary>
/// How an area is filled.
/// </summary>
public abstract class Brush
{
    internal abstract SKPaint CreatePaint();

    internal static SKColor ToSkia(Color color)
    {
        var rgba = color.ToPixel<Rgba32>();
        return new SKColor(rgba.R, rgba.G, rgba.B, rgba.A);
    }
}

public sealed class SolidBrush(Color color) : Brush
{
    public Color Color { get; } = color;

    internal override SKPaint CreatePaint() => new() { Color = ToSkia(Color), IsAntialias = true, Style = SKPaintStyle.Fill };
}

/// <summary>
/// A repeating 4x4 pattern: one row in the fore colour, three in the back colour.
/// </summary>
public sealed class PatternBrush(Color foreColor, Color backColor) : Brush
{
    internal override SKPaint CreatePaint()
    {
        using var pattern = new SKBitmap(4, 4);
        for (var y = 0; y < 4; y++)
            for (var x = 0; x < 4; x++)
                pattern.SetPixel(x, y, ToSkia(y == 1 ? foreColor : backColor));
        return new SKPaint { Shader = SKShader.CreateBitmap(pattern, SKShaderTileMode.Repeat, SKShaderTileMode.Repeat), Style = SKPaintStyle.Fill };
    }
}

public static class Brushes
{
    public static SolidBrush Solid(Color color) => new(color);

    public static PatternBrush Horizontal(Color foreColor, Color backColor) => new(foreColor, backColor);
}

/// <summary>
/// How an outline is drawn.
/// </summary>
public abstract class Pen(Color color, float width, float[]? dashes)
{
    internal SKPaint CreatePaint() => new()
    {
        Color = Brush.ToSkia(color),
        StrokeWidth = width,
        IsAntialias = true,
        Style = SKPaintStyle.Stroke,
        PathEffect = dashes is null ? null : SKPathEffect.CreateDash(dashes.Select(x => x * width).ToArray(), 0),
    };
}

public sealed class SolidPen(Color color, float width) : Pen(color, width, null);

public sealed class PatternPen(Color color, float width, float[] pattern) : Pen(color, width, pattern);

public static class Pens
{
    public static SolidPen Solid(Color color, float width) => new(color, width);

    public static PatternPen DashDot(Color color, float width) => new(color, width, [3f, 1f, 1f, 1f]);
}

/// <summary>
/// Options of a drawing operation; shapes and text are drawn antialiased.
/// </summary>
public sealed class DrawingOptions
{
}
