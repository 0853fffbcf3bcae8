namespace ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;

/// <summary>
/// Both must stay equal to Down | Up (0b11), since FromUpDown relies on that combination.
/// </summary>
[Flags]
public enum ValidDirections
{
    None = 0b00,
    Down = 0b01,
    Up = 0b10,
    Both = 0b11,
    // Names the callers use for the same two bits: Close/Reverse/NS = Down, Open/Forward/NW = Up,
    // and Configured = both directions.
    Close = Down,
    Open = Up,
    Reverse = Down,
    Forward = Up,
    ValidDirection_NS = Down,
    ValidDirection_NW = Up,
    Configured = Both,
}
