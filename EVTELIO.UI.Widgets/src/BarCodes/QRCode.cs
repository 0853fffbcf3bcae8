/*
 * Renders a Blazor img element whose source is a PNG QR code as a base64 data URI. When parameters
 * are set, Data is encoded at error-correction level Q and drawn in black on a transparent
 * Size-by-Size canvas, optionally with a centred logo. The resulting URI is stored in a field that
 * the render tree reads.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Forms;
using SkiaSharp;
using SkiaSharp.QrCode;
using SkiaSharp.QrCode.Models;
using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace EVTELIO.UI.Widgets.BarCodes;

public class QRCode : ComponentBase
{

    [Parameter, Required]
    public string Data { get; set; } = "https://www.example-vendor.example";

    [Parameter]
    public short Size { get; set; } = 512;

    [Parameter]
    public bool IncludeLogo { get; set; }

    private string QRSrc = string.Empty;

    internal static byte[] OpenResource(string resourceNameSuffix)
    {
        var assembly = Assembly.GetExecutingAssembly();

        string resourceName;
        // Single throws when no resource name, or more than one, ends with the suffix; both cases
        // are rethrown with every available name listed.
        try
        {
            resourceName = assembly.GetManifestResourceNames()
                .Where(x => x.EndsWith(resourceNameSuffix))
                .Single();
        }
        catch (InvalidOperationException ex)
        {
            throw new ApplicationException($"resourceNameSuffix {resourceNameSuffix} not found in {string.Join(", ", assembly.GetManifestResourceNames())}", ex);
        }

        // A missing stream becomes an empty stream, so the method then returns an empty array.
        var stream = assembly.GetManifestResourceStream(resourceName) ?? Stream.Null;

        using var ms = new MemoryStream();
        stream.CopyTo(ms);
        return ms.ToArray();
    }

    private string GenerateBase64String()
    {
        using var qrGenerator = new QRCodeGenerator();
        QRCodeData qrCodeData = qrGenerator.CreateQrCode(Data, ECCLevel.Q);
        var info = new SKImageInfo(Size, Size);
        using (var surface = SKSurface.Create(info))
        {
            var canvas = surface.Canvas;

            IconData? iconData = new IconData();
            
            if (IncludeLogo)
            {
                byte[] res = OpenResource("QRCodeLogo-32x32.png");
                // The logo covers 15 percent of the code, which level Q error correction can
                // tolerate when scanning.
                iconData = new IconData { Icon = SKBitmap.Decode(res), IconSizePercent = 15 };
            }
            else
            {
                iconData = null;
            }

            // SKColor.Empty leaves the light modules transparent.
            canvas.Render(qrCodeData, info.Width, info.Height, SKColor.Empty, SKColor.Parse("000000"), iconData);

            return $"data:image/png;base64,{Convert.ToBase64String(surface.Snapshot().Encode(SKEncodedImageFormat.Png, 100).ToArray())}";
        }
    }

    protected override void OnParametersSet()
    {
        // Generating here keeps BuildRenderTree cheap; the image is rebuilt whenever the parent
        // passes parameters again.
        QRSrc = GenerateBase64String();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "img");
        // Scales the image to its container, so Size sets pixel resolution rather than displayed
        // size.
        builder.AddAttribute(1, "width", "100%");
        builder.AddAttribute(2, "src", QRSrc);
        builder.CloseElement();
    }

}
