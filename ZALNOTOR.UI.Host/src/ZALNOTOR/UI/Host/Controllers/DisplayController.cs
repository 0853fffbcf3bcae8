/*
 * Serves HTTP responses under api/display: design media and its JSON alternative, device
 * screenshots, and PNG images of text drawn from request parameters. Each action forwards to one
 * of the injected device, design-editor or media services and wraps the returned stream or bytes
 * in a file response. In the two media actions, cancellation becomes an empty response and any
 * other failure inside their try blocks becomes a logged 404. Errors in the screenshot and text
 * actions, and argument errors raised before those try blocks, propagate to the caller. Every file
 * action is marked for public 24-hour caching.
 */
using ZALNOTOR.UI.Host;
using ZenroRo.Elite.TotalClient.Abstractions.DeviceV2;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;
using ZenroRo.Drawing;
using ZenroRo.Drawing.Abstractions;
using Microsoft.AspNetCore.Mvc;
/*
 * Controller for the /api/display/ endpoints
 */
namespace ZALNOTOR.UI.Host.Controllers;

[Route("api/display")]
public class DisplayController : Controller
{
    private readonly IDesignCollectionEditorServiceV2 designCollectionEditorServiceV2;
    private readonly IMediaServiceV2 mediaServiceV2;
    private readonly ILogger<DisplayController> logger;
    // Services
    private readonly IDeviceServiceV2 deviceServiceV2;




    public DisplayController(
        ILogger<DisplayController> logger,
        IDeviceServiceV2 deviceServiceV2,
        IDesignCollectionEditorServiceV2 designCollectionEditorServiceV2,
        IMediaServiceV2 mediaServiceV2)
    {
        this.logger = logger;
        this.deviceServiceV2 = deviceServiceV2;
        this.designCollectionEditorServiceV2 = designCollectionEditorServiceV2;
        this.mediaServiceV2 = mediaServiceV2;
    }



    public IActionResult Index() { return View(); }

    [Route("screenshot/full/{uuid}")]
    // Cache 24 hours, so can be CDNed in future.
    [ResponseCache(Duration = 86400, Location = ResponseCacheLocation.Any)]
    public IActionResult ScreenShotLast(string uuid, CancellationToken ct) { return NotFound(); }


    [Route("design/media/{mediauuid}")]
    // Cache 24 hours, so can be CDNed in future.
    [ResponseCache(Duration = 86400, Location = ResponseCacheLocation.Any)]
    public async Task<IActionResult> GetMedia(string mediauuid, CancellationToken ct)
    {
        // A blank id throws before the try block, so it is neither logged nor turned into a 404
        // here.
        if (string.IsNullOrWhiteSpace(mediauuid))
        {
            throw new ArgumentException("'mediauuid' cannot be null or whitespace.", nameof(mediauuid));
        }

        try
        {
            var response = await designCollectionEditorServiceV2.GetMediaAsync(mediauuid, ct);
            // The service's stream is handed to File, and MVC's file result writes it to the
            // response and then disposes it.
            return File(response.Stream, response.ContentType);
        }
        catch (TaskCanceledException)
        {
            // A cancelled request returns an empty result instead of being logged as an error.
            return new EmptyResult();
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to get media for {uuid}", mediauuid);
            return NotFound();
        }
    }

    /// <summary>
    /// The last segment is split at the dot, so ".../abc.json" binds encodedKey "abc" and ext
    /// "json".
    /// </summary>
    [Route("design/edit/media/{mediaUUID}/{encodedKey}.{ext}")]
    // Cache 24 hours, so can be CDNed in future.
    [ResponseCache(Duration = 86400, Location = ResponseCacheLocation.Any)]
    public async Task<IActionResult> GetEditMedia(string mediaUUID, string encodedKey, string ext, CancellationToken ct)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(encodedKey);
        // Decoding runs outside the try, so a key that fails to decode propagates instead of
        // becoming a 404.
        var designKey = designCollectionEditorServiceV2.DecodeDesignKey(encodedKey);


        try
        {
            Stream? stream;
            string contentType;
            // The comparison is exact and case-sensitive. Only "json" asks the design for its
            // "cepaint/json" alternative content, at the path the media service gives for the
            // UUID, or an empty path when there is none. Any other extension serves the raw media,
            // as GetMedia does.
            if (ext == "json")
            {
                (stream, contentType) = (await designCollectionEditorServiceV2.GetContentAlternativeAsync(designKey, mediaServiceV2.GetPathFromMediaUUID(mediaUUID) ?? "", "cepaint/json", ct), "application/json");
            }
            else
            {
                var response = await designCollectionEditorServiceV2.GetMediaAsync(mediaUUID, ct);
                (stream, contentType) = (response.Stream, response.ContentType);
            }
            return File(stream, contentType);
        }
        catch (TaskCanceledException)
        {
            return new EmptyResult();
        }
        catch (Exception ex)
        {
            // The log entry records encodedKey, not mediaUUID.
            logger.LogError(ex, "Failed to get media for {uuid}", encodedKey);
            return NotFound();
        }
    }

    [Route("device/screenshot/{uuid}")]
    // Cache 24 hours, so can be CDNed in future.
    [ResponseCache(Duration = 86400, Location = ResponseCacheLocation.Any)]
    public async Task<IActionResult> GetScreenShot(string uuid, CancellationToken ct)
    {
        // There is no try block here, so service errors and cancellation propagate. Only a null
        // stream becomes a 404.
        var response = await deviceServiceV2.GetScreenShotAsync(uuid, ct);
        return response.Stream != null ? File(response.Stream, response.ContentType) : NotFound();
    }

    /// <summary>
    /// Parameters bind by name from the request, and absent ints arrive as 0. The style and
    /// alignment ints are cast to their enums without a range check, so any number passes through
    /// to the renderer.
    /// </summary>
    [Route("render/text")]
    // Cache 24 hours, so can be CDNed in future.
    [ResponseCache(Duration = 86400, Location = ResponseCacheLocation.Any)]
    public async Task<IActionResult> GetTextAsImage(
        string DesignCollectionUUID,
        string FontFamily,
        string Text,
        int FontSize,
        int textDrawingAlignment,
        int fontDrawingStyle,
        int Width,
        int Height,
        string NormalColor,
        string HighlightColor,
        string ShadowColor,
        int NormalTextEffectStyle,
        int HighlightTextEffectStyle,
        int ShadowTextEffectStyle,
        int NormalOffsetX,
        int NormalOffsetY,
        int HighlightOffsetX,
        int HighlightOffsetY,
        int ShadowOffsetX,
        int ShadowOffsetY,
        CancellationToken ct)
    {
        // Null Text becomes empty so the renderer always receives a string.
        if (Text == null)
        {
            Text = string.Empty;
        }

        // Each colour string is cut into consecutive two-character chunks, so "FF102030" gives
        // ["FF","10","20","30"]. The effects below parse these as hex: A=255, R=16, G=32, B=48. A
        // null colour, one shorter than eight characters, or a non-hex chunk throws, and none of
        // these errors are caught.
        var NormalColorLowest = NormalColor.Select((c, index) => new { c, index }).GroupBy(x => x.index / 2).Select(group => new string(group.Select(elem => elem.c).ToArray())).ToArray();
        var HighlightColorLowest = HighlightColor.Select((c, index) => new { c, index }).GroupBy(x => x.index / 2).Select(group => new string(group.Select(elem => elem.c).ToArray())).ToArray();
        var ShadowColorLowest = ShadowColor.Select((c, index) => new { c, index }).GroupBy(x => x.index / 2).Select(group => new string(group.Select(elem => elem.c).ToArray())).ToArray();

        // Create a text renderer.
        ITextRenderer tr = new TextRenderer()
        {
            // Normal
            Normal = new TextEffect()
            {
                Style = (TextEffectStyle)NormalTextEffectStyle,
                OffsetX = NormalOffsetX,
                OffsetY = NormalOffsetY,
                Color = new ColorARBG()
                {
                    A = Convert.ToByte(NormalColorLowest[0], 16),
                    R = Convert.ToByte(NormalColorLowest[1], 16),
                    G = Convert.ToByte(NormalColorLowest[2], 16),
                    B = Convert.ToByte(NormalColorLowest[3], 16)
                }
            },
            // Highlight
            Highlight = new TextEffect()
            {
                Style = (TextEffectStyle)HighlightTextEffectStyle,
                OffsetX = HighlightOffsetX,
                OffsetY = HighlightOffsetY,
                Color = new ColorARBG()
                {
                    A = Convert.ToByte(HighlightColorLowest[0], 16),
                    R = Convert.ToByte(HighlightColorLowest[1], 16),
                    G = Convert.ToByte(HighlightColorLowest[2], 16),
                    B = Convert.ToByte(HighlightColorLowest[3], 16)
                }
            },
            // Shadow
            Shadow = new TextEffect()
            {
                Style = (TextEffectStyle)ShadowTextEffectStyle,
                OffsetX = ShadowOffsetX,
                OffsetY = ShadowOffsetY,
                Color = new ColorARBG()
                {
                    A = Convert.ToByte(ShadowColorLowest[0], 16),
                    R = Convert.ToByte(ShadowColorLowest[1], 16),
                    G = Convert.ToByte(ShadowColorLowest[2], 16),
                    B = Convert.ToByte(ShadowColorLowest[3], 16)
                }
            },
            ViewPort = new Size()
            {
                Width = Width,
                Height = Height
            },
            FontFamilyName = FontFamily,
            FontSize = (float)FontSize,
            FontDrawingStyle = (FontDrawingStyle)fontDrawingStyle,
            TextDrawingAlignment = (TextDrawingAlignment)textDrawingAlignment,
        };

        // Load font manager from design.
        IFontManager fontManager = await designCollectionEditorServiceV2.LoadFontManagerFromDesignAsync(DesignCollectionUUID, tr.FontManager, ct);
        // The renderer's FontManager goes to the design service with DesignCollectionUUID, and
        // that call completes before drawing starts. The drawn PNG bytes are returned as
        // image/png.
        byte[] bb = await tr.DrawTextPngAsync(Text, true);
        return File(bb, "image/png");
    }
}
