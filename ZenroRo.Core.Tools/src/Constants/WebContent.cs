using System.IO.Compression;
using System.Xml.Serialization;
using static ZenroRo.Core.Tools.Constants.WebContent;

namespace ZenroRo.Core.Tools.Constants;

/// <summary>
/// Content type strings for web images and video, with arrays grouping them for membership checks.
/// </summary>
public static class WebContent
{
    public const string WEB_PNG = "image/png";
    public const string WEB_JPEG = "image/jpeg";
    public const string WEB_TIFF = "image/tiff";
    public const string WEB_XICON = "image/x-icon";
    public const string WEB_MSICON = "image/vnd.microsoft.icon";
    public const string WEB_GIF = "image/gif";
    public const string WEB_DEJAVU = "image/vnd.jdvu";
    public const string WEB_SVG = "image/svg+xml";
    public const string WEB_WMF = "image/x-wmf"; // Windows Metafile (WMF)
    public const string WEB_EMF = "image/x-emf"; // Enhanced Metafile (EMF)

    /// <summary>
    /// The order here has no meaning; add new image constants to this array as well, or they will
    /// be missing from any check against it.
    /// </summary>
    public static readonly string[] Image = [
            /// <summary>
            /// The PNG format.
            /// </summary>
            WEB_PNG,
            // <summary>
            // The JPEG format.
            // </summary>
            WEB_JPEG,
            // <summary>
            // The TIFF format.
            // </summary>
            WEB_TIFF,
            // <summary>
            // The X-Icon format.
            // </summary>
            WEB_XICON,
            // <summary>
            // The MSIcon format.
            // </summary>
            WEB_MSICON,
            // <summary>
            // The GIF format.
            // </summary>
            WEB_GIF,

            /// <summary>
            /// The DjVu format.
            /// </summary>
            WEB_DEJAVU,

            /// <summary>
            /// The Svg format.
            /// </summary>
            WEB_SVG,

            /// <summary>
            /// The Wmf format.
            /// </summary>
            WEB_WMF,

            /// <summary>
            /// The Emf format.
            /// </summary>
            WEB_EMF
        ];
    public const string WEB_MPEG = "video/mpeg";
    public const string WEB_MP4 = "video/mp4";
    public const string WEB_QUICK = "video/quicktime";
    public const string WEB_WMV = "video/x-ms-wmv";
    public const string WEB_MSVIDEO = "video/x-msvideo";
    public const string WEB_FLV = "video/x-flv";
    public const string WEB_WEBM = "video/webm";

    /// <summary>
    /// Video types are listed in a different order from their constants, so order should not be
    /// relied on.
    /// </summary>
    public static readonly string[] Video = [
            /// <summary>
            /// The Mp4 format.
            /// </summary>
            WEB_MP4,

            /// <summary>
            /// The Mpeg format.
            /// </summary>
            WEB_MPEG,

            /// <summary>
            /// The WEB_WEBM format.
            /// </summary>
            WEB_WEBM,

            /// <summary>
            /// The QuickTime format.
            /// </summary>
            WEB_QUICK,

            /// <summary>
            /// The WMV format.
            /// </summary>
            WEB_WMV,

            /// <summary>
            /// The AVI format.
            /// </summary>
            WEB_MSVIDEO,

            /// <summary>
            /// The FLV format.
            /// </summary>
            WEB_FLV

            ];
}
