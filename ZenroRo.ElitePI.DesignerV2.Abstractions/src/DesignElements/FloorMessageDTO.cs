namespace ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;
/// <summary>
/// The class used to hold information about a Message that is linked to a Floor.
/// </summary>
/// <remarks>
/// This is a Record instead of a Class because the Designer interacts with it.
/// Yet, since Controls are immutable we've decided it was safer to use Record so Designer doesn't attempt to change any settings.
/// We will need to adjust how Controls are passed to Designer when they change in the future, as changing X/Y or SP/SS/ST alerts may be needed, but for now this is a good compromise.
/// </remarks>
public record class FloorMessageDTO : DisplayElementDTO, IFloorMessageRO
{
	public required string FloorNameCar0 { get; init; }
	public required int FloorOrdinal { get; init; }

	/// <summary>
	/// Copies the display element's members by reference and marks the floor as unset: empty
	/// FloorNameCar0 and FloorOrdinal of -1.
	/// </summary>
	public static FloorMessageDTO CreateFrom(DisplayElementDTO displayElementDTO) => new()
	{
		DisplayElementType = displayElementDTO.DisplayElementType,
		Effects = displayElementDTO.Effects,
		Font = displayElementDTO.Font,
		Media = displayElementDTO.Media,
		Text = displayElementDTO.Text,
		FloorNameCar0 = string.Empty,
		FloorOrdinal = -1
	};

	/// <summary>
	/// Chains to the base copy constructor so the inherited display element members are copied
	/// before the floor fields.
	/// </summary>
	protected FloorMessageDTO(FloorMessageDTO original) : base(original)
	{
		FloorNameCar0 = original.FloorNameCar0;
		FloorOrdinal = original.FloorOrdinal;
	}
	public FloorMessageDTO() { }
}
