// Stand-in for SkiaSharp.QrCode (not served): QR codes encoded by QRCoder and drawn onto a Skia canvas.
using System.Collections;
using SkiaSharp.QrCode.Models;

namespace SkiaSharp.QrCode
{
    /// <summary>
    /// How much of the code may be covered or damaged and still read.
    /// </summary>
    public enum ECCLevel
    {
        L,
        M,
        Q,
        H,
    }

    /// <summary>
    /// The modules of one QR code, quiet zone included; true is a dark module.
    /// </summary>
    public class QRCodeData
    {
        internal QRCodeData(IReadOnlyList<BitArray> moduleMatrix) => ModuleMatrix = moduleMatrix;

        public IReadOnlyList<BitArray> ModuleMatrix { get; }
    }

    /// <summary>
    /// Encodes text as a QR code.
    /// </summary>
    public class QRCodeGenerator : IDisposable
    {
        private readonly QRCoder.QRCodeGenerator generator = new();

        public QRCodeData CreateQrCode(string plainText, ECCLevel eccLevel)
        {
            using var data = generator.CreateQrCode(plainText, (QRCoder.QRCodeGenerator.ECCLevel)(int)eccLevel);
            return new QRCodeData(data.ModuleMatrix.Select(row => new BitArray(row)).ToList());
        }

        public void Dispose() => generator.Dispose();
    }

    public static class QRCodeRenderExtensions
    {
        /// <summary>
        /// Clears the canvas to <paramref name="clearColor"/> and fills the code's dark modules with
        /// <paramref name="codeColor"/> over <paramref name="width"/> by <paramref name="height"/>
        /// pixels; the icon, when given, is drawn in the middle at its percentage of the width.
        /// </summary>
        public static void Render(this SKCanvas canvas, QRCodeData data, int width, int height, SKColor clearColor, SKColor codeColor, IconData? iconData = null)
        {
            canvas.Clear(clearColor);
            var count = data.ModuleMatrix.Count;
            var moduleWidth = (float)width / count;
            var moduleHeight = (float)height / count;
            using var paint = new SKPaint { Color = codeColor, IsAntialias = false };
            for (var y = 0; y < count; y++)
            {
                for (var x = 0; x < count; x++)
                {
                    if (data.ModuleMatrix[y][x])
                    {
                        canvas.DrawRect(SKRect.Create(x * moduleWidth, y * moduleHeight, moduleWidth, moduleHeight), paint);
                    }
                }
            }

            if (iconData?.Icon is { } icon)
            {
                var iconWidth = width * iconData.IconSizePercent / 100f;
                var iconHeight = height * iconData.IconSizePercent / 100f;
                canvas.DrawBitmap(icon, SKRect.Create((width - iconWidth) / 2, (height - iconHeight) / 2, iconWidth, iconHeight));
            }
        }
    }
}

namespace SkiaSharp.QrCode.Models
{
    /// <summary>
    /// A picture drawn in the middle of the code.
    /// </summary>
    public class IconData
    {
        public SKBitmap? Icon { get; set; }

        public int IconSizePercent { get; set; }
    }
}
