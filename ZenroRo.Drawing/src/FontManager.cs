/*
 * Keeps one SixLabors FontCollection per instance: fonts are added from the installed system fonts
 * or from streams, then listed as name-and-culture records or as the library's own family objects.
 */
using ZenroRo.Drawing.Abstractions;
using SixLabors.Fonts;
using System.IO;
using System.Linq;

namespace ZenroRo.Drawing;
public class FontManager : IFontManager
{
    private readonly FontCollection fontCollection = new();
    public void AddSystemFonts()
    {
        fontCollection.AddSystemFonts();
    }

    public FontFamilyDTO[] GetFontFamilies()
    {
        // Culture.Name supplies the second field of each record.
        return fontCollection.Families.Select(x => new FontFamilyDTO(x.Name, x.Culture.Name)).ToArray();
    }

    internal FontFamily[] GetFamiliesInternal()
    {
        return fontCollection.Families.ToArray();
    }

    public void Add(Stream stream)
    {
        fontCollection.Add(stream);
    }
}
