namespace ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;
/// <summary>
/// The class used to hold information about a Control.
/// </summary>
/// <remarks>
/// This is a Record instead of a Class because the Designer interacts with it.
/// Yet, since Controls are immutable we've decided it was safer to use Record so Designer doesn't attempt to change any settings.
/// We will need to adjust how Controls are passed to Designer when they change in the future, as changing X/Y or SP/SS/ST alerts may be needed, but for now this is a good compromise.
/// </remarks>
public record class ControlDTO : IControlRO
{
	public string AdvType { get; init; }
	public required DisplayElementDTO BaseElement { get; init; }
	public required RectDTO Bounds { get; init; }
	public int CarNumber { get; init; }
	public string EMSType { get; init; }
	public required LocationDTO Location { get; init; }
	public bool Locked { get; init; }
	public required string Name { get; init; }
	public required string SectionName { get; init; }
	public required string Type { get; init; }
	public bool Visible { get; init; }

	/// <summary>
	/// Returns null when this control is not an ArrowControlDTO, so callers must check the result
	/// before using it.
	/// </summary>
	public ArrowControlDTO? AsArrowControlDTO() => this as ArrowControlDTO;
	public TimeDateDisplayControlDTO? AsTimeDateDisplayControlDTO() => this as TimeDateDisplayControlDTO;
	public MessageControlDTO? AsMessageControlDTO() => this as MessageControlDTO;

	/// <summary>
	/// Copy constructor used by the record's with-expressions; it copies references, so
	/// BaseElement, Bounds and Location are shared with the original rather than cloned.
	/// </summary>
	protected ControlDTO(ControlDTO original)
	{
		AdvType = original.AdvType;
		BaseElement = original.BaseElement;
		Bounds = original.Bounds;
		CarNumber = original.CarNumber;
		EMSType = original.EMSType;
		Location = original.Location;
		Locked = original.Locked;
		Name = original.Name;
		SectionName = original.SectionName;
		Type = original.Type;
		Visible = original.Visible;
	}

	/// <summary>
	/// Parameterless constructor so object initializers can set the required members.
	/// </summary>
	public ControlDTO() { }
}
