using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using ZenroRo.Drawing;
using ZenroRo.Drawing.Abstractions;

namespace Program.Core.Tests;

public class DrawingTests
{
    private static TextEffect Effect(TextEffectStyle style, byte red, int offset) => new()
    {
        Style = style,
        OffsetX = offset,
        OffsetY = offset,
        Color = new ColorARBG { A = 255, R = red, G = 0, B = 0 },
    };

    [Fact]
    public async Task Text_is_drawn_to_a_png_of_the_view_port_size_in_the_normal_colour_on_the_left()
    {
        var renderer = new TextRenderer
        {
            FontFamilyName = "Liberation Sans",
            FontSize = 40,
            TextDrawingAlignment = TextDrawingAlignment.Left,
            Normal = Effect(TextEffectStyle.Normal, 255, 0),
            Highlight = Effect(TextEffectStyle.None, 0, 0),
            Shadow = Effect(TextEffectStyle.Real, 128, 3),
            ViewPort = new ZenroRo.Drawing.Abstractions.Size { Width = 300, Height = 60 },
        };

        var png = await renderer.DrawTextPngAsync("Floor 12", enableCharSub: false);

        using var image = Image.Load<Rgba32>(png);
        Assert.Equal((300, 60), (image.Width, image.Height));
        var drawn = new List<int>();
        for (var y = 0; y < image.Height; y++)
            for (var x = 0; x < image.Width; x++)
                if (image[x, y] is { A: > 200, R: 255, G: 0 }) drawn.Add(x);
        Assert.NotEmpty(drawn);
        Assert.True(drawn.Min() < 30 && drawn.Max() < 250);
    }
}
