namespace ZenroRo.Elite.TotalClient.Abstractions.Graph;

/// <summary>
/// Flags: Bank is 1, Group is 2, Car is 4 and Collection is 8; All is 7, which sets the first
/// three bits.
/// </summary>
[Flags]
public enum GraphContainment
{
    Bank = 1,
    Group = 2,
    Car = 4,
    Collection = 8,
    All = 7,
    // A lift car seen as one channel of displays.
    Channel = Car,
    // The groupings the graph screens name: displays by device group, ENET and lift-car subnet
    // ("Organize by Device Groups"), by ENET alone, and the design collections.
    Subnets = Bank | Group | Channel,
    Networks = Bank,
    Collections = Collection
}
