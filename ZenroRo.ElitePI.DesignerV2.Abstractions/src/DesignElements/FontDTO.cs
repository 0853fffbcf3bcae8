using ZenroRo.Core.Tools.Collections;

namespace ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;
/// <summary>
/// A record representing a font used in Designer.
/// </summary>
/// <param name="Face">The name of the Font Face to use.</param>
/// <param name="Size">The point size of the font.</param>
/// <param name="Color">The color of the font.</param>
/// <param name="Style">The style of the font.</param>
/// <param name="AdvancedFeatures">The list of advanced features supported by the font.</param>
/// <remarks>a Record was used as it will be used by Designer.</remarks>
public record class FontDTO(string Face, int Size, ColorDTO Color, DesignFontStyle Style, ValueList<string> AdvancedFeatures) : IFontRO
{
	/// <summary>
	/// A property, not a field, so each read builds a new FontDTO with its own empty
	/// AdvancedFeatures list.
	/// </summary>
	public static FontDTO Default => new("Arial", 15, ColorDTO.Default, DesignFontStyle.Normal, new ValueList<string>());
}
