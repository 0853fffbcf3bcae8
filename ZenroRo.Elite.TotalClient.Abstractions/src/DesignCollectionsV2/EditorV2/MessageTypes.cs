namespace ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;

/// <summary>
/// Unknown is the last member, so it is not the default value 0.
/// </summary>
public enum MessageTypes
{
    Floor,
    Scheduled,
    Unknown,
    FloorMessage = Floor,
    ScheduledMessage = Scheduled,
    // Scheduled messages listed as the events they show.
    Event = Scheduled
}
