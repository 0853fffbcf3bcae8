namespace ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;
/// <summary>
/// a record representing font effects applied to a DisplayElementDTO.
/// </summary>
/// <remarks>a Record was used as it will be used by Designer.</remarks>
public record class FontEffectsDTO : IFontEffectsRO
{
	public TextAlignment Alignment { get; init; }
	public required TextEffectDTO Highlight { get; init; }
	public required TextEffectDTO Shadow { get; init; }

	/// <summary>
	/// Copy constructor for with-expressions; Highlight and Shadow stay shared with the original.
	/// </summary>
	protected FontEffectsDTO(FontEffectsDTO original)
	{
		Alignment = original.Alignment;
		Highlight = original.Highlight;
		Shadow = original.Shadow;
	}

	public FontEffectsDTO() { }

	/// <summary>
	/// A public static field, not a property, so one shared instance is handed out and the field
	/// itself can be reassigned.
	/// </summary>
	public static FontEffectsDTO Default = new FontEffectsDTO() { Alignment = TextAlignment.Center, Highlight = TextEffectDTO.Default, Shadow = TextEffectDTO.Default };
}
