using ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;

namespace ZenroRo.ElitePI.DesignerV2;

/// <summary>
/// Lobby floor messages
/// </summary>
/// <param name="DisplayElementType">What type of display element</param>
/// <param name="Effects">Special effects associated with this element</param>
/// <param name="Font">Font of the message (if applicable)</param>
/// <param name="Media">Media of the element</param>
public record FloorMessage(
    DisplayElementTypes DisplayElementType,
    FontEffects Effects,
    Font Font,
    Media? Media
    ) : DisplayElement(DisplayElementType, Effects, Font, Media)
{
    /// <summary>
    /// The default message
    /// </summary>
    public static FloorMessage Default = new FloorMessage(
        DisplayElementTypes.FloorMessage,
        new FontEffects(),
        ElitePI.DesignerV2.Font.Default,
        null) { FloorOrdinal = -1 };

    /// <summary>
    /// Floor name for car 0
    /// </summary>
    public string FloorNameCar0 { get; set; } = null!;

    /// <summary>
    /// The Ordinal of the floor that this message is for
    /// </summary>
    public int FloorOrdinal { get; set; }

    /// <summary>
    /// Create an equivalent DTO
    /// </summary>
    /// <returns></returns>
    public new FloorMessageDTO AsDTO()
    {
        // The base DTO holds only the display element fields; the floor fields are added with a
        // with expression, because the base conversion knows nothing of them. The new modifier
        // hides the base AsDTO, so a call made through a DisplayElement reference still returns
        // the base DTO without the floor fields.
        return FloorMessageDTO.CreateFrom(base.AsDTO()) with
        {
            FloorNameCar0 = this.FloorNameCar0,
            FloorOrdinal = FloorOrdinal
        };
    }
}
