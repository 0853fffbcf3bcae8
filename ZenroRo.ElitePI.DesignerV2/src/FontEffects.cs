/*
 * Holds a text alignment plus a highlight and a shadow TextEffect, and converts them to and from a
 * nine-field comma-separated string and a FontEffectsDTO. The string groups fields by kind rather
 * than by effect: alignment, then the two colours, two depths, two directions and two styles,
 * highlight first in each pair.
 */
using ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;

namespace ZenroRo.ElitePI.DesignerV2;
public sealed record class FontEffects
{
	public TextAlignment Alignment { get; set; } = TextAlignment.Center;
	/// <summary>
	/// Each instance gets its own TextEffect objects, so two FontEffects never start out sharing
	/// one.
	/// </summary>
	public TextEffect Highlight { get; set; } = new();
	public TextEffect Shadow { get; set; } = new();

	public override string ToString()
	=> string.Join(",",
	[
		// 1 - Alignment
		((int)Alignment).ToString(),
		// 2 - Color
		Highlight.Color.ToHexString(),
		// 3 - Color
		Shadow.Color.ToHexString(),
		// 4 - Size
		Highlight.Depth.ToString(),
		// 5 - Size
		Shadow.Depth.ToString(),
		// 6 - Direction
		((int)Highlight.Direction).ToString(),
		// 7 - Direction
		((int)Shadow.Direction).ToString(),
		// 8 - Style
		((int)Highlight.Style).ToString(),
		// 9 - Style
		((int)Shadow.Style).ToString(),
	]);

	public static FontEffects Parse(string value)
	{
		// Null throws ArgumentNullException, while an empty string splits into one element and
		// fails the count check below with ArgumentOutOfRangeException.
		if (value == null)
			throw new ArgumentNullException(nameof(value));

		string[] values = value.Split(',');
		if (values.Length != 9)
			throw new ArgumentOutOfRangeException(nameof(value), values.Length, "Expected 9, Invalid Lenth of items");

		// Highlight reads odd indices 1, 3, 5, 7 and Shadow even indices 2, 4, 6, 8, matching the
		// interleaved order ToString writes.
		return new()
		{
			Alignment = (TextAlignment)DeserializerHelper.SoftGetInt32(values, 0),
			Highlight = new TextEffect()
			{
				Color = Color.ColorFromHexString(DeserializerHelper.SoftGetString(values, 1)),
				Depth = DeserializerHelper.SoftGetInt32(values, 3),
				Direction = (EffectDirection)DeserializerHelper.SoftGetInt32(values, 5),
				Style = (EffectStyle)DeserializerHelper.SoftGetInt32(values, 7)
			},
			Shadow = new TextEffect()
			{
				Color = Color.ColorFromHexString(DeserializerHelper.SoftGetString(values, 2)),
				Depth = DeserializerHelper.SoftGetInt32(values, 4),
				Direction = (EffectDirection)DeserializerHelper.SoftGetInt32(values, 6),
				Style = (EffectStyle)DeserializerHelper.SoftGetInt32(values, 8)
			}
		};
	}
	/// <summary>
	/// Builds new TextEffect objects field by field instead of keeping the DTO's effect objects,
	/// converting each colour through Color.CreateFromDTO.
	/// </summary>
	public static FontEffects CreateFromDTO(FontEffectsDTO value)
	{
		return new()
		{
			Alignment = value.Alignment,
			Highlight = new TextEffect()
			{
				Color = Color.CreateFromDTO(value.Highlight.Color),
				Depth = value.Highlight.Depth,
				Direction = value.Highlight.Direction,
				Style = value.Highlight.Style
			},
			Shadow = new TextEffect()
			{
				Color = Color.CreateFromDTO(value.Shadow.Color),
				Depth = value.Shadow.Depth,
				Direction = value.Shadow.Direction,
				Style = value.Shadow.Style
			}
		};
	}

	/// <summary>
	/// Delegates each effect to TextEffect.AsDTO and copies the alignment, the same three members
	/// CreateFromDTO reads back.
	/// </summary>
	internal FontEffectsDTO AsDTO()
	{
		return new FontEffectsDTO()
		{
			Highlight = Highlight.AsDTO(),
			Shadow = Shadow.AsDTO(),
			Alignment = Alignment
		};
	}
}
