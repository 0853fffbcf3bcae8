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

public class MediaConversionTests
{
    [Fact]
    public void A_png_becomes_an_uncompressed_32_bit_tga_and_a_jpeg()
    {
        using var png = new MemoryStream();
        using (var source = new Image<Rgba32>(8, 4, new Rgba32(10, 20, 30, 255)))
            source.SaveAsPng(png);
        var formatter = new ImageFormatter();

        png.Position = 0;
        using var tga = formatter.ToTGAStream(png);
        png.Position = 0;
        var jpeg = formatter.ToJpg(png);

        var header = new byte[18];
        tga.ReadExactly(header);
        Assert.Equal(2, header[2]);
        Assert.Equal((8, 4, 32), (BitConverter.ToUInt16(header, 12), BitConverter.ToUInt16(header, 14), (int)header[16]));
        Assert.Equal(new byte[] { 0xFF, 0xD8 }, jpeg[..2]);
    }

    [Fact]
    public async Task A_video_converts_to_wmv_in_avi_and_gives_a_png_thumbnail()
    {
        var source = Path.Combine(Directory.CreateTempSubdirectory("video").FullName, "clip.mp4");
        using (var ffmpeg = System.Diagnostics.Process.Start("ffmpeg", $"-v error -f lavfi -i testsrc=duration=1:size=160x120:rate=10 -pix_fmt yuv420p \"{source}\""))
            await ffmpeg.WaitForExitAsync();
        using var processor = await ZenroRo.Video.Common.VideoProcessor.CreateFromFileAsync(source, default);

        using var thumbnail = await processor.GetThumbNailAsync(80, 60, ZenroRo.Video.Common.VideoProcessor.OutputImageFormats.Png, ZenroRo.Video.Common.VideoProcessor.Zooming.Fit, _ => Task.CompletedTask, default);
        using var avi = await processor.ConvertToAsync(80, 60, ZenroRo.Video.Common.VideoProcessor.OutputVideoFormats.WMV1_AVI, ZenroRo.Video.Common.VideoProcessor.Zooming.Fit, _ => Task.CompletedTask, default);

        using var content = new MemoryStream();
        await avi.CopyToAsync(content);
        var text = System.Text.Encoding.ASCII.GetString(content.ToArray());
        Assert.StartsWith("RIFF", text);
        Assert.Contains("AVI ", text);
        Assert.Contains("WMV1", text);
        using var image = Image.Load<Rgba32>(thumbnail);
        Assert.Equal((80, 60), (image.Width, image.Height));
    }
}

public class ImageFittingTests
{
    private static MemoryStream Png(int width, int height, Action<Image<Rgba32>>? paint = null)
    {
        using var image = new Image<Rgba32>(width, height, new Rgba32(255, 0, 0, 255));
        paint?.Invoke(image);
        var ms = new MemoryStream();
        image.SaveAsPng(ms);
        ms.Position = 0;
        return ms;
    }

    [Fact]
    public void Images_are_cropped_padded_or_scaled_to_the_design_size()
    {
        var drawing = new DrawingServiceV2();

        // Centred crop: a green column at x=150 of 1000 lands at x=50 of the 800 wide middle.
        using var cropped = Image.Load<Rgba32>(drawing.CropOrPadCenteringImageStream(Png(1000, 700, i => { for (var y = 0; y < 700; y++) i[150, y] = new Rgba32(0, 255, 0, 255); }), 800, 600));
        // Padding: a narrower, lower image is framed in black.
        using var padded = Image.Load<Rgba32>(drawing.CropOrPadImageStream(Png(100, 50), 200, 100));
        // Best fit: a wide image is scaled to the width and padded with transparency above and below.
        using var fitted = Image.Load<Rgba32>(drawing.ScaleAndPadImageStreamBestFit(Png(400, 100), 200, 200));

        Assert.Equal((800, 600), (cropped.Width, cropped.Height));
        Assert.Equal(255, cropped[50, 300].G);
        Assert.Equal((200, 100), (padded.Width, padded.Height));
        Assert.Equal(new Rgba32(255, 0, 0, 255), padded[100, 50]);
        Assert.Equal(new Rgba32(0, 0, 0, 255), padded[10, 10]);
        Assert.Equal((200, 200), (fitted.Width, fitted.Height));
        Assert.Equal(0, fitted[100, 10].A);
        Assert.Equal(new Rgba32(255, 0, 0, 255), fitted[100, 100]);
    }
}
