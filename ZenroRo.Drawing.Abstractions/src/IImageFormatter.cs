/*
 * Converts stream image data to BMP, JPEG, PNG or TGA as bytes or streams, and renders WMF bytes
 * to PNG asynchronously.
 */
namespace ZenroRo.Drawing.Abstractions;

public interface IImageFormatter
{
    byte[] ToBmp(Stream imagedata);
    Stream ToBmpStream(Stream imagedata);
    byte[] ToJpg(Stream imagedata);
    Stream ToJpgStream(Stream imagedata);
    byte[] ToPng(Stream imagedata);
    Stream ToPngStream(Stream imagedata);
    Stream ToTGAStream(Stream imagedata);
    Task<byte[]> WmfToPngAsync(byte[] wmfbytes, int width, int height, CancellationToken cancellationToken);
}
