// Stand-in for SixLabors.ImageSharp.Drawing (not to use here): the drawing calls ZenroRo.Drawing makes inside
// Mutate, each run as a processor that draws with Skia onto the image's pixels.
using SixLabors.Fonts;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;
using SixLabors.ImageSharp.Processing.Processors;
using SkiaSharp;

namespace SixLabors.ImageSharp.Drawing.Processing;

public static class DrawingProcessingExtensions
{
    public static IImageProcessingContext Fill(this IImageProcessingContext context, Color color) =>
        context.ApplyProcessor(new SkiaDrawProcessor(canvas => canvas.Clear(Brush.ToSkia(color))));

    public static IImageProcessingContext Fill(this IImageProcessingContext context, Color color, Rectangle rectangle) =>
        context.ApplyProcessor(new SkiaDrawProcessor(canvas =>
        {
            using var paint = new SolidBrush(color).CreatePaint();
            canvas.DrawRect(rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height, paint);
        }));

    public static IImageProcessingContext Fill(this IImageProcessingContext context, Brush brush, IPath path) =>
        context.ApplyProcessor(new SkiaDrawProcessor(canvas =>
        {
            using var paint = brush.CreatePaint();
            using var skiaPath = path.ToSkiaPath();
            canvas.DrawPath(skiaPath, paint);
        }));

    public static IImageProcessingContext Draw(this IImageProcessingContext context, Pen pen, IPath path) =>
        context.ApplyProcessor(new SkiaDrawProcessor(canvas =>
        {
            using var paint = pen.CreatePaint();
            using var skiaPath = path.ToSkiaPath();
            canvas.DrawPath(skiaPath, paint);
        }));

    /// <summary>
    /// Lays the text out with the options (font, origin, alignment, wrapping), fills the glyphs
    /// with the brush and outlines them with the pen.
    /// </summary>
    public static IImageProcessingContext DrawText(this IImageProcessingContext context, DrawingOptions drawingOptions, RichTextOptions textOptions, string text, Brush? brush, Pen? pen) =>
        context.ApplyProcessor(new SkiaDrawProcessor(canvas =>
        {
            var renderer = new SkiaGlyphRenderer();
            TextRenderer.RenderTextTo(renderer, text, textOptions);
            using var path = renderer.Path;
            if (brush is not null)
            {
                using var fill = brush.CreatePaint();
                canvas.DrawPath(path, fill);
            }
            if (pen is not null)
            {
                using var stroke = pen.CreatePaint();
                canvas.DrawPath(path, stroke);
            }
        }));
}

/// <summary>
/// Copies the image into a Skia bitmap, lets the drawing run, and copies the result back.
/// </summary>
internal sealed class SkiaDrawProcessor(Action<SKCanvas> draw) : IImageProcessor
{
    public IImageProcessor<TPixel> CreatePixelSpecificProcessor<TPixel>(Configuration configuration, Image<TPixel> source, Rectangle sourceRectangle)
        where TPixel : unmanaged, IPixel<TPixel> => new Processor<TPixel>(draw, source);

    private sealed class Processor<TPixel>(Action<SKCanvas> draw, Image<TPixel> source) : IImageProcessor<TPixel>
        where TPixel : unmanaged, IPixel<TPixel>
    {
        public void Execute()
        {
            using var rgba = source.CloneAs<Rgba32>();
            var bytes = new byte[rgba.Width * rgba.Height * 4];
            rgba.CopyPixelDataTo(bytes);

            using var bitmap = new SKBitmap(new SKImageInfo(rgba.Width, rgba.Height, SKColorType.Rgba8888, SKAlphaType.Unpremul));
            System.Runtime.InteropServices.Marshal.Copy(bytes, 0, bitmap.GetPixels(), bytes.Length);
            using (var canvas = new SKCanvas(bitmap))
            {
                draw(canvas);
            }
            System.Runtime.InteropServices.Marshal.Copy(bitmap.GetPixels(), bytes, 0, bytes.Length);

            using var drawn = Image.LoadPixelData<Rgba32>(bytes, rgba.Width, rgba.Height);
            source.ProcessPixelRows(accessor =>
            {
                for (var y = 0; y < accessor.Height; y++)
                {
                    var row = accessor.GetRowSpan(y);
                    for (var x = 0; x < row.Length; x++)
                    {
                        row[x].FromRgba32(drawn[x, y]);
                    }
                }
            });
        }

        public void Dispose()
        {
        }
    }
}
