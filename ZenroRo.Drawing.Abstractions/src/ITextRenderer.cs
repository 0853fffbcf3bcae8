/*
 * Text rendering settings, such as font, size, alignment, viewport and three TextEffect layers,
 * are applied by one async call that returns PNG bytes.
 */
using System.Threading.Tasks;

namespace ZenroRo.Drawing.Abstractions;

public interface ITextRenderer
{
    FontDrawingStyle FontDrawingStyle { get; set; }
    string FontFamilyName { get; set; }
    IFontManager FontManager { get; }
    float FontSize { get; set; }
    TextEffect Highlight { get; set; }
    TextEffect Normal { get; set; }
    TextEffect Shadow { get; set; }
    TextDrawingAlignment TextDrawingAlignment { get; set; }
    Size ViewPort { get; set; }

    /// <summary>
    /// By default, character substitution is on and the substitute is the replacement character.
    /// </summary>
    Task<byte[]> DrawTextPngAsync(string text, bool enableCharSub=true, char missingFontSubChar='�');
}
