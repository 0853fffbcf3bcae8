/*
 * Models a font as face, size, colour and style plus free-form feature strings, and converts it to
 * and from a comma-separated text form and a FontDTO. ToString writes face, size, hex colour,
 * numeric style and then each feature, and Parse reads the fields back in that same order.
 */
using ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;

namespace ZenroRo.ElitePI.DesignerV2;

public record class Font(string Face, int Size, Color Color, DesignFontStyle Style)
{
	public string[] AdvancedFeatures { get; set; } = [];

	public static Font Default = new Font("Arial", 15, new Color() { A = 0, R = 192, B = 192, G = 192 }, DesignFontStyle.Regular);

	public override string ToString() => string.Join(",", [Face, Size.ToString(), Color.ToHexString(), ((int)Style).ToString(), .. AdvancedFeatures]);

	/// <summary>
	/// Only ArgumentException and its subclasses are caught and turn into false with result left
	/// null; any other exception type propagates.
	/// </summary>
	public static bool TryParse(string value, out Font? result)
	{
		bool success = false;
		result = null;
		try
		{
			result = Parse(value);
			success = true;
		}
		catch (ArgumentException)
		{ }
		return success;
	}

	public static Font Parse(string value)
	{
		if (string.IsNullOrWhiteSpace(value))
		{
			throw new ArgumentException($"'{nameof(value)}' cannot be null or whitespace.", nameof(value));
		}

		string[] parts = value.Split(',');

		// At least four parts are required, so "a,15,x" (3 parts) is rejected; every part after
		// the fourth becomes an advanced feature.
		if (parts.Length < 4)
			throw new ArgumentException($"'{nameof(value)}' must have at least 4 parts. was {parts.Length} parts '{value}'", nameof(value));

		if (!int.TryParse(parts[1], out int size))
			throw new ArgumentException("'value' must have valid size. was " + parts[1], nameof(value));

		if (!int.TryParse(parts[3], out int fontstyle))
			throw new ArgumentException("'value' must have valid DesignFontStyle. was " + parts[3], nameof(value));

		Color color = Color.ColorFromHexString(parts[2]);

		// parts[4..] is an empty array when exactly four parts are given.
		return new Font(parts[0], size, color, (DesignFontStyle)fontstyle)
		{
			AdvancedFeatures = parts[4..]
		};
	}

	/// <summary>
	/// ToArray copies the DTO's feature list, so later changes to that list do not reach this Font.
	/// </summary>
	public static Font CreateFromDTO(FontDTO value) => new Font(value.Face, value.Size, Color.CreateFromDTO(value.Color), value.Style)
	{
		AdvancedFeatures = value.AdvancedFeatures.ToArray()
	};

	public FontDTO AsDTO() => new(Face, Size, Color.AsDTO(), Style, AdvancedFeatures);
};
