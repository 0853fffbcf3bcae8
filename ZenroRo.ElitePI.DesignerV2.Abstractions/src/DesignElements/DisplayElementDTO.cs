using ZenroRo.Core.Tools.Collections;

namespace ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;
/// <summary>
/// The class used to hold information about a Control Display Element.
/// </summary>
/// <remarks>
/// This is a Record instead of a Class because the Designer interacts with it.
/// Yet, since Control Display Elements are immutable we've decided it was safer to use Record so Designer doesn't attempt to change any settings.
/// We will need to adjust how Control Display Elements are passed to Designer when they change in the future, as font changes and/or text changes may be needed, but for now this is a good compromise.
/// </remarks>
public record class DisplayElementDTO : IDisplayElementRO
{
	public DisplayElementTypes DisplayElementType { get; init; }
	public required FontEffectsDTO Effects { get; init; }
	public required FontDTO Font { get; init; }
	public required MediaDTO Media { get; init; }
	/// <summary>
	/// Defaults to an empty list so a record built without text never holds a null Text.
	/// </summary>
	public ValueList<string> Text { get; init; } = new ValueList<string>();

	/// <summary>
	/// Shallow copy for with-expressions: Effects, Font, Media and the Text list are the same
	/// instances as in the original.
	/// </summary>
	protected DisplayElementDTO(DisplayElementDTO original)
	{
		DisplayElementType = original.DisplayElementType;
		Effects = original.Effects;
		Font = original.Font;
		Media = original.Media;
		Text = original.Text;
	}
	public DisplayElementDTO() { }
}
