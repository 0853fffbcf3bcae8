// Stand-in display device: what its screen shows, drawn as a PNG for the screenshot command.
using SkiaSharp;

namespace EliteDevice;

public static class ScreenRenderer
{
    public static byte[] Render(DeviceState state, int width, int height)
    {
        using var bitmap = new SKBitmap(Math.Max(width, 1), Math.Max(height, 1));
        using (var canvas = new SKCanvas(bitmap))
        {
            canvas.Clear(new SKColor(0x10, 0x28, 0x50));
            canvas.Scale(bitmap.Width / (float)state.Width, bitmap.Height / (float)state.Height);
            using var font = new SKFont(SKTypeface.Default, state.Height / 16f);
            using var paint = new SKPaint { Color = SKColors.White, IsAntialias = true };
            string[] lines =
            [
                "Stand-in display",
                $"Design: {Path.GetFileNameWithoutExtension(DeviceState.ActiveDesign.Replace('\\', '/'))}",
                $"{state.LocalNow:yyyy-MM-dd HH:mm:ss}  {state.TimeZoneId}",
            ];
            for (var i = 0; i < lines.Length; i++)
                canvas.DrawText(lines[i], state.Width / 20f, state.Height / 5f * (i + 1), font, paint);
            if (state.Locator.Length > 0 && state.LocatorUntilUtc > DateTime.UtcNow)
            {
                paint.Color = SKColors.Yellow;
                using var big = new SKFont(SKTypeface.Default, state.Height / 6f);
                canvas.DrawText(state.Locator, state.Width / 20f, state.Height * 0.85f, big, paint);
            }
        }
        using var data = bitmap.Encode(SKEncodedImageFormat.Png, 100);
        return data.ToArray();
    }
}
