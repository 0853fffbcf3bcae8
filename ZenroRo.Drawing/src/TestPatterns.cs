using SixLabors.ImageSharp.Drawing.Processing;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;
using SixLabors.ImageSharp.Formats.Png;
using System;
using System.IO;

namespace ZenroRo.Drawing;

public static class TestPatterns
{
    /// <summary>
    /// Returns an undisposed PNG stream, rewound to the start, that the caller must dispose.
    /// </summary>
    public static Stream StarPattern01(int width, int height)
    {
        int minValue = Math.Min(width, height);
        // Width and height must be positive, or the image cannot be created.
        using (var image = new Image<Rgba32>(width, height))
        {
            // Define a brush and pen
            var brush = Brushes.Horizontal(Color.Red, Color.Blue);
            var pen = Pens.DashDot(Color.Green, 2);
            // The radii scale with the smaller side. For example, 200x100 gives a centre of
            // (100,50), an inner radius of 20 and an outer radius of 60. Because 0.6 exceeds half
            // the side, the tips run past the edges and are clipped.
            var star = new SixLabors.ImageSharp.Drawing.Star(width / 2f, height / 2f, 5, minValue * 0.2f, minValue * 0.6f);
            // Draw a star and fill it with the brush
            
            image.Mutate(x => x.Fill(brush, star).Draw( pen, star));
            var ms = new MemoryStream();
            // Save the image to the MemoryStream as PNG
            image.Save(ms, new PngEncoder());

            // Reset the position of the stream for reading
            ms.Position = 0;
            return ms;
        }
    }

    /// <summary>
    /// Same geometry as StarPattern01, with the fill and outline colours swapped.
    /// </summary>
    public static Stream StarPattern02(int width, int height)
    {
        int minValue = Math.Min(width, height);
        using (var image = new Image<Rgba32>(width, height))
        {
            // Define a brush and pen
            var brush = Brushes.Horizontal(Color.Green, Color.Blue);
            var pen = Pens.DashDot(Color.Red, 2);

            // Draw a star and fill it with the brush
            var star = new SixLabors.ImageSharp.Drawing.Star(width / 2f, height / 2f, 5, minValue * 0.2f, minValue * 0.6f);
            image.Mutate(x => x.Fill(brush, star).Draw(pen, star));
            var ms = new MemoryStream();
            // Save the image to the MemoryStream as PNG
            image.Save(ms, new PngEncoder());

            // Reset the position of the stream for reading
            ms.Position = 0;
            return ms;
        }
    }
}
