/*
 * Declares a drawing service that works on image bytes and streams. It can read an image's
 * resolution and center color, look up color names, and create solid, transparent or test images.
 * It also fits a source image into a width-by-height canvas by cropping, padding, scaling or
 * filling. The stream-based fitting methods take an optional ImageExtensions value for the output
 * type, which defaults to null.
 */
#nullable disable
using ZenroRo.Drawing.Abstractions;

namespace ZenroRo.Drawing.Abstractions;
public interface IDrawingServiceV2
{
    ResolutionDTO GetResolution(byte[] drawing);
    ColorNamesDTO[] GetColorNames();
    string GetColorNameOrDefault(string hex,string defaultvalue=null);
    /// <summary>
    /// Unlike the stream-based fitting methods below, this works on a byte array and takes a hex
    /// fill color instead of an optional output image type.
    /// </summary>
    byte[] CropOrAndExandImage(byte[] imagesource, int width, int height, string colorhex);

    /// <summary>
    /// Creates a solid color image with given width and height with given hex color.
    /// </summary>
    byte[] CreateColorImage(int width, int height, string colorhex);
    /// <summary>
    /// Generates a test image with specified width and height and message formats.
    /// </summary>

    byte[] GenerateTestImage(int width, int height, string[] message);
    Stream CropOrPadImageStream(Stream ms, int width, int height, EliteExtensions.ImageExtensions? canvasimagetype = null);

    Stream ScaleAndPadImageStreamHorizontal(Stream ms, int width, int height, EliteExtensions.ImageExtensions? ext = null);
    Stream ScaleAndPadImageStreamVertical(Stream ms, int width, int height, EliteExtensions.ImageExtensions? ext = null);
    Stream ScaleImageStream(Stream ms, int width, int height, EliteExtensions.ImageExtensions? canvasimagetype = null);

    /// <summary>
    /// Async counterpart of GenerateTestImage that returns a Stream instead of a byte array.
    /// </summary>
    Task<Stream> GenerateTestImageAsync(int width, int height, string[] message);
    Stream FillCanvasImageStream(Stream ms, int width, int height, EliteExtensions.ImageExtensions?  ext = null);
    Stream CropOrPadCenteringImageStream(Stream ms, int width, int height, EliteExtensions.ImageExtensions? canvasimagetype = null);
    string GetCenterColorHexFromStream(Stream imageStream);
    byte[] CreateColorOrTransparentImage(int width, int height, string colorhex, float alpha);
    Stream ScaleAndPadImageStreamBestFit(Stream ms, int width, int height, EliteExtensions.ImageExtensions? canvasimagetype = null);
    Stream FillCanvasImageStream2(Stream ms, int width, int height, EliteExtensions.ImageExtensions? canvasimagetype = null);
}
