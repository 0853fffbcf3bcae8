/*
 * Converts image data between formats: each method decodes the input stream into a 32-bit RGBA
 * image with ImageSharp and re-encodes it as BMP, JPEG, PNG or TGA, while WMF input goes to a
 * separate converter that produces PNG bytes. The byte-array methods dispose their buffer after
 * copying it out; the stream methods return an open MemoryStream rewound to the start, which the
 * caller then owns.
 */
using ZenroRo.Drawing.Abstractions;
using ZenroRo.Drawing.WMF;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats.Bmp;
using SixLabors.ImageSharp.Formats.Jpeg;
using SixLabors.ImageSharp.Formats.Png;
using SixLabors.ImageSharp.Formats.Tga;
using SixLabors.ImageSharp.PixelFormats;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace ZenroRo.Drawing;
public class ImageFormatter:IImageFormatter
{
    public Task<byte[]> WmfToPngAsync(byte[] wmfbytes, int width, int height, CancellationToken cancellationToken)
    {
        // A new converter is created on each call, and its task is returned without awaiting it.
        var nativeWmfConverter = new NativeWMFConverter();
        return nativeWmfConverter.GetPNGBytesFromWMFAsync(wmfbytes,width,height, cancellationToken);
    }
    public byte[] ToBmp(Stream imagedata)
    {
        using (var image = Image.Load<Rgba32>(imagedata))
        {
            using (var ms = new MemoryStream())
            {
                image.Save(ms, new BmpEncoder());
                ms.Position = 0;
                // ToArray copies the whole buffer whatever the Position, so the returned bytes do
                // not depend on the rewind.
                return ms.ToArray();
            }
        }
    }

    public byte[] ToJpg(Stream imagedata)
    {
        using (var image = Image.Load<Rgba32>(imagedata))
        {
            using (var ms = new MemoryStream())
            {
                // Quality 100 is the top of the encoder's 1 to 100 scale, which gives larger files
                // with the least compression loss.
                image.Save(ms, new JpegEncoder() { Quality = 100 });
                ms.Position = 0;
                return ms.ToArray();
            }
        }
    }

    public byte[] ToPng(Stream imagedata)
    {
        using (var image = Image.Load<Rgba32>(imagedata))
        {
            using (var ms = new MemoryStream())
            {
                image.Save(ms, new PngEncoder());
                ms.Position = 0;
                return ms.ToArray();
            }
        }
    }

    public Stream ToBmpStream(Stream imagedata)
    {
        using (var image = Image.Load<Rgba32>(imagedata))
        {
            
            // This stream is not in a using block because it is returned; only the decoded image
            // is disposed on exit.
            var ms = new MemoryStream();
            image.Save(ms, new BmpEncoder());
            // Rewound so the caller reads from the first encoded byte instead of the end.
            ms.Position = 0;
            return ms;
            
        }
    }

    public Stream ToJpgStream(Stream imagedata)
    {
        using (var image = Image.Load<Rgba32>(imagedata))
        {
            var ms = new MemoryStream();
            image.Save(ms, new JpegEncoder() { Quality = 100 });
            ms.Position = 0;
            return ms;

        }
    }

    public Stream ToPngStream(Stream imagedata)
    {
        using (var image = Image.Load<Rgba32>(imagedata))
        {
            var ms = new MemoryStream();
            image.Save(ms, new PngEncoder());
            ms.Position = 0;
            return ms;
        }
    }

    public Stream ToTGAStream(Stream imagedata)
    {
        using (var image = Image.Load<Rgba32>(imagedata))
        {
            var ms = new MemoryStream();
            // encode with 32bit per pixel, and no compression
            image.Save(ms, new TgaEncoder { BitsPerPixel = TgaBitsPerPixel.Pixel32, Compression = TgaCompression.None });
            ms.Position = 0;
            return ms;
        }
    }
}
