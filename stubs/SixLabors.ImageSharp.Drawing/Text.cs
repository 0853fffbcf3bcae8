// Stand-in for SixLabors.ImageSharp.Drawing (not to use here): text laid out by SixLabors.Fonts and
// its glyph outlines drawn with Skia.
using System.Numerics;
using SixLabors.Fonts;
using SkiaSharp;

namespace SixLabors.ImageSharp.Drawing.Processing;

/// <summary>
/// Text layout options with runs that may carry decorations.
/// </summary>
public class RichTextOptions(Font font) : TextOptions(font)
{
}

/// <summary>
/// A run of text with the decorations (underline and so on) drawn under it.
/// </summary>
public class RichTextRun : TextRun
{
    public TextDecorations TextDecorations { get; init; }
}

/// <summary>
/// Collects the glyph outlines and decoration lines that SixLabors.Fonts lays out into one path.
/// </summary>
internal sealed class SkiaGlyphRenderer : IGlyphRenderer
{
    public SKPath Path { get; } = new();
    private TextDecorations decorations;

    public void BeginText(in FontRectangle bounds)
    {
    }

    public bool BeginGlyph(in FontRectangle bounds, in GlyphRendererParameters parameters)
    {
        decorations = (parameters.TextRun as RichTextRun)?.TextDecorations ?? TextDecorations.None;
        return true;
    }

    public void BeginFigure()
    {
    }

    public void MoveTo(Vector2 point) => Path.MoveTo(point.X, point.Y);

    public void LineTo(Vector2 point) => Path.LineTo(point.X, point.Y);

    public void QuadraticBezierTo(Vector2 secondControlPoint, Vector2 point) => Path.QuadTo(secondControlPoint.X, secondControlPoint.Y, point.X, point.Y);

    public void CubicBezierTo(Vector2 secondControlPoint, Vector2 thirdControlPoint, Vector2 point) =>
        Path.CubicTo(secondControlPoint.X, secondControlPoint.Y, thirdControlPoint.X, thirdControlPoint.Y, point.X, point.Y);

    public void EndFigure() => Path.Close();

    public void EndGlyph()
    {
    }

    public void EndText()
    {
    }

    public TextDecorations EnabledDecorations() => decorations;

    public void SetDecoration(TextDecorations textDecorations, Vector2 start, Vector2 end, float thickness)
    {
        Path.AddRect(new SKRect(start.X, start.Y - thickness / 2, end.X, start.Y + thickness / 2));
    }
}
