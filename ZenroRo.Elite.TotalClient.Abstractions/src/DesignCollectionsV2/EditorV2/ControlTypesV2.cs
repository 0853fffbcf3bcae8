namespace ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;

/// <summary>
/// Other is the first member, so it is the default value 0.
/// </summary>
public enum ControlTypesV2
{
    Other,
    Floor,
    Message,
    Arrow,
    TimeDate,
    // The names of the design file's control kinds.
    FloorDisplay = Floor,
    FullMatrix = Message,
    ArrowDisplay = Arrow,
    TimeAndDate = TimeDate,
    MessageDisplay = Other,
    // The names the screens use: the time display, the other displays, and the display that
    // carries the scheduled and floor messages, whose slides the user edits and picks in the
    // design viewer.
    Time = TimeDate,
    Generic = Other,
    Slides = Message,
    Widget = Message,
    FloorMessageLandingDisplay = Message
}
