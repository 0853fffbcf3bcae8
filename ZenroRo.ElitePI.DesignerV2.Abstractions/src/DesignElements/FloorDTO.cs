namespace ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;
/// <summary>
/// DTO to hold Floor Level Design information.
/// </summary>
/// <remarks>
/// This is a Record instead of a Class because Designer interacts with it.
/// Yet, since this information is immutable we've decided it was safer to use Record so Designer doesn't attempt to change any settings.
/// We will need to adjust how this is passed to Designer when the floor information changes in the future, as adding/removing floors or changing a Floor Name or Ordinal may be needed, but for now this is a good compromise.
/// </remarks>
public record class FloorDTO
{
	/// <summary>
	/// Not required, so a FloorDTO built without an initializer for it leaves Name null.
	/// </summary>
	public string Name { get; init; }
	public int Ordinal { get; init; }

	/// <summary>
	/// Copy constructor backing with-expressions; both members are copied by value or string
	/// reference.
	/// </summary>
	protected FloorDTO(FloorDTO original)
	{
		Name = original.Name;
		Ordinal = original.Ordinal;
	}

	public FloorDTO() { }
}
