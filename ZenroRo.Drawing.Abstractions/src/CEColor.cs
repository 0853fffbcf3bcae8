/*
 * Named colors are held as strings made of a '#' followed by six hexadecimal digits, two each for
 * red, green and blue, with no alpha. A separate record holds a color as four byte channels.
 * Nothing here converts between the two forms, so a caller that needs bytes from a named color
 * must parse the string itself. For example, Orange "#FFA500" splits into 0xFF, 0xA5 and 0x00,
 * which are 255, 165 and 0.
 */
using System.Diagnostics.CodeAnalysis;

namespace ZenroRo.Drawing.Abstractions;
/// <summary>
/// The struct has no instance state and every member is static, so a CEColors value made with new
/// or default carries nothing; callers read the fields through the type name. The fields are static
/// readonly rather than const, so they are set when the type is initialized and cannot be used
/// where C# demands a compile-time constant, such as a switch case label or an attribute argument.
/// </summary>
public struct CEColors
{
    /// <summary>
    /// Hex letters are upper case in every field, so a case-sensitive comparison against a
    /// lower-case code such as "#f0f8ff" will not match unless case is ignored or the input is
    /// normalized first.
    /// </summary>
    public static readonly string AliceBlue = "#F0F8FF";
    public static readonly string AntiqueWhite = "#FAEBD7";
    /// <summary>
    /// Aqua and Cyan share the value "#00FFFF", so a lookup from hex code back to a name has two
    /// answers for this code.
    /// </summary>
    public static readonly string Aqua = "#00FFFF";
    public static readonly string Aquamarine = "#7FFFD4";
    public static readonly string Azure = "#F0FFFF";
    public static readonly string Beige = "#F5F5DC";
    public static readonly string Bisque = "#FFE4C4";
    /// <summary>
    /// All three channels are at 0.
    /// </summary>
    public static readonly string Black = "#000000";
    public static readonly string BlanchedAlmond = "#FFEBCD";
    public static readonly string Blue = "#0000FF";
    public static readonly string BlueViolet = "#8A2BE2";
    public static readonly string Brown = "#A52A2A";
    public static readonly string BurlyWood = "#DEB887";
    public static readonly string CadetBlue = "#5F9EA0";
    public static readonly string Chartreuse = "#7FFF00";
    public static readonly string Chocolate = "#D2691E";
    public static readonly string Coral = "#FF7F50";
    public static readonly string CornflowerBlue = "#6495ED";
    public static readonly string Cornsilk = "#FFF8DC";
    public static readonly string Crimson = "#DC143C";
    /// <summary>
    /// This is the same code as Aqua.
    /// </summary>
    public static readonly string Cyan = "#00FFFF";
    public static readonly string DarkBlue = "#00008B";
    public static readonly string DarkCyan = "#008B8B";
    public static readonly string DarkGoldenrod = "#B8860B";
    /// <summary>
    /// DarkGray is 0xA9, or 169, per channel. That is higher, and so lighter, than Gray at 0x80, or
    /// 128, so these names do not order brightness.
    /// </summary>
    public static readonly string DarkGray = "#A9A9A9";
    public static readonly string DarkGreen = "#006400";
    public static readonly string DarkKhaki = "#BDB76B";
    public static readonly string DarkMagenta = "#8B008B";
    public static readonly string DarkOliveGreen = "#556B2F";
    public static readonly string DarkOrange = "#FF8C00";
    public static readonly string DarkOrchid = "#9932CC";
    public static readonly string DarkRed = "#8B0000";
    public static readonly string DarkSalmon = "#E9967A";
    public static readonly string DarkSeaGreen = "#8FBC8B";
    public static readonly string DarkSlateBlue = "#483D8B";
    public static readonly string DarkSlateGray = "#2F4F4F";
    public static readonly string DarkTurquoise = "#00CED1";
    public static readonly string DarkViolet = "#9400D3";
    public static readonly string DeepPink = "#FF1493";
    public static readonly string DeepSkyBlue = "#00BFFF";
    public static readonly string DimGray = "#696969";
    public static readonly string DodgerBlue = "#1E90FF";
    public static readonly string Firebrick = "#B22222";
    public static readonly string FloralWhite = "#FFFAF0";
    public static readonly string ForestGreen = "#228B22";
    /// <summary>
    /// Fuchsia and Magenta both hold "#FF00FF". A dictionary keyed by hex code and built from all
    /// these fields must treat this pair, and the Aqua and Cyan pair, as duplicate keys.
    /// </summary>
    public static readonly string Fuchsia = "#FF00FF";
    public static readonly string Gainsboro = "#DCDCDC";
    public static readonly string GhostWhite = "#F8F8FF";
    public static readonly string Gold = "#FFD700";
    public static readonly string Goldenrod = "#DAA520";
    public static readonly string Gray = "#808080";
    public static readonly string Green = "#008000";
    public static readonly string GreenYellow = "#ADFF2F";
    public static readonly string Honeydew = "#F0FFF0";
    public static readonly string HotPink = "#FF69B4";
    public static readonly string IndianRed = "#CD5C5C";
    public static readonly string Indigo = "#4B0082";
    public static readonly string Ivory = "#FFFFF0";
    public static readonly string Khaki = "#F0E68C";
    public static readonly string Lavender = "#E6E6FA";
    public static readonly string LavenderBlush = "#FFF0F5";
    public static readonly string LawnGreen = "#7CFC00";
    public static readonly string LemonChiffon = "#FFFACD";
    public static readonly string LightBlue = "#ADD8E6";
    public static readonly string LightCoral = "#F08080";
    public static readonly string LightCyan = "#E0FFFF";
    public static readonly string LightGoldenrodYellow = "#FAFAD2";
    public static readonly string LightGray = "#D3D3D3";
    public static readonly string LightGreen = "#90EE90";
    public static readonly string LightPink = "#FFB6C1";
    public static readonly string LightSalmon = "#FFA07A";
    public static readonly string LightSeaGreen = "#20B2AA";
    public static readonly string LightSkyBlue = "#87CEFA";
    public static readonly string LightSlateGray = "#778899";
    public static readonly string LightSteelBlue = "#B0C4DE";
    public static readonly string LightYellow = "#FFFFE0";
    public static readonly string Lime = "#00FF00";
    public static readonly string LimeGreen = "#32CD32";
    public static readonly string Linen = "#FAF0E6";
    /// <summary>
    /// This duplicates Fuchsia's code.
    /// </summary>
    public static readonly string Magenta = "#FF00FF";
    public static readonly string Maroon = "#800000";
    public static readonly string MediumAquamarine = "#66CDAA";
    public static readonly string MediumBlue = "#0000CD";
    public static readonly string MediumOrchid = "#BA55D3";
    public static readonly string MediumPurple = "#9370DB";
    public static readonly string MediumSeaGreen = "#3CB371";
    public static readonly string MediumSlateBlue = "#7B68EE";
    public static readonly string MediumSpringGreen = "#00FA9A";
    public static readonly string MediumTurquoise = "#48D1CC";
    public static readonly string MediumVioletRed = "#C71585";
    public static readonly string MidnightBlue = "#191970";
    public static readonly string MintCream = "#F5FFFA";
    public static readonly string MistyRose = "#FFE4E1";
    public static readonly string Moccasin = "#FFE4B5";
    public static readonly string NavajoWhite = "#FFDEAD";
    public static readonly string Navy = "#000080";
    public static readonly string OldLace = "#FDF5E6";
    public static readonly string Olive = "#808000";
    public static readonly string OliveDrab = "#6B8E23";
    public static readonly string Orange = "#FFA500";
    public static readonly string OrangeRed = "#FF4500";
    public static readonly string Orchid = "#DA70D6";
    public static readonly string PaleGoldenrod = "#EEE8AA";
    public static readonly string PaleGreen = "#98FB98";
    public static readonly string PaleTurquoise = "#AFEEEE";
    public static readonly string PaleVioletRed = "#DB7093";
    public static readonly string PapayaWhip = "#FFEFD5";
    public static readonly string PeachPuff = "#FFDAB9";
    public static readonly string Peru = "#CD853F";
    public static readonly string Pink = "#FFC0CB";
    public static readonly string Plum = "#DDA0DD";
    public static readonly string PowderBlue = "#B0E0E6";
    public static readonly string Purple = "#800080";
    public static readonly string Red = "#FF0000";
    public static readonly string RosyBrown = "#BC8F8F";
    public static readonly string RoyalBlue = "#4169E1";
    public static readonly string SaddleBrown = "#8B4513";
    public static readonly string Salmon = "#FA8072";
    public static readonly string SandyBrown = "#F4A460";
    public static readonly string SeaGreen = "#2E8B57";
    public static readonly string SeaShell = "#FFF5EE";
    public static readonly string Sienna = "#A0522D";
    public static readonly string Silver = "#C0C0C0";
    public static readonly string SkyBlue = "#87CEEB";
    public static readonly string SlateBlue = "#6A5ACD";
    public static readonly string SlateGray = "#708090";
    public static readonly string Snow = "#FFFAFA";
    public static readonly string SpringGreen = "#00FF7F";
    public static readonly string SteelBlue = "#4682B4";
    public static readonly string Tan = "#D2B48C";
    public static readonly string Teal = "#008080";
    public static readonly string Thistle = "#D8BFD8";
    public static readonly string Tomato = "#FF6347";
    public static readonly string Turquoise = "#40E0D0";
    public static readonly string Violet = "#EE82EE";
    public static readonly string Wheat = "#F5DEB3";
    /// <summary>
    /// All three channels are at their maximum of 255 (0xFF).
    /// </summary>
    public static readonly string White = "#FFFFFF";
    public static readonly string WhiteSmoke = "#F5F5F5";
    public static readonly string Yellow = "#FFFF00";
    public static readonly string YellowGreen = "#9ACD32";
}

/// <summary>
/// Holds one color as four bytes, each from 0 to 255, which can be set only in an object
/// initializer or a with-expression. As a record, two instances compare equal when all four
/// channels match. Any channel left out of the initializer stays 0, so an instance built with only
/// R, G and B has an A of 0.
/// </summary>
public record ColorARBG
{
    public byte A { get; init; }
    public byte R { get; init; }
    /// <summary>
    /// B is declared before G, so the record's generated ToString lists the channels as A, R, B, G
    /// rather than in the red, green, blue order of the hex strings above. Set the channels by
    /// name.
    /// </summary>
    public byte B { get; init; }
    public byte G { get; init; }
}
