/*
 * Two value-compared records: one pairs a color name with its hex code, the other a font family
 * name with a culture string.
 */
namespace ZenroRo.Drawing.Abstractions;
public record ColorNamesDTO(string Name, string HexCode);
public record FontFamilyDTO(string Name, string Culture);
