namespace ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;

/// <summary>
/// One bit per day, starting with Sunday at bit 0; All is the seven bits together (127), so a
/// Monday-to-Friday set is 0b011_1110.
/// </summary>
[Flags]
public enum ScheduleDays
{
    None = 0b000_0000,
    Sunday = 0b000_0001,
    Monday = 0b000_0010,
    Tuesday = 0b000_0100,
    Wednesday = 0b000_1000,
    Thursday = 0b001_0000,
    Friday = 0b010_0000,
    Saturday = 0b100_0000,
    All = 0b111_1111,
    // The design file's own "every day" bit (Design.ALL_MASK), set beside or instead of the days.
    ScheduleDays_Everyday = 0b1000_0000,
    EveryDay = ScheduleDays_Everyday,
}
