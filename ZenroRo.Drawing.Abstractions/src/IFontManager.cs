/*
 * Lists font families and registers fonts from streams or the system.
 */
namespace ZenroRo.Drawing.Abstractions;
public interface IFontManager
{
    FontFamilyDTO[] GetFontFamilies();
    void Add(Stream stream);
    void AddSystemFonts();
}
