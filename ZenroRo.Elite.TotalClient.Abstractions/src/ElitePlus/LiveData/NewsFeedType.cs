namespace ZenroRo.Elite.TotalClient.Abstractions.ElitePlus.LiveData;

/// <summary>
/// Numbering starts at 1, so the default value 0 matches no member.
/// </summary>
public enum NewsFeedType
{
    US = 1,
    World = 2,
    Top = 3,
    Political = 4,
    Business = 5,
    // The stored default of a new subscription (no feed chosen, the device's own data), and the
    // customer's own feed.
    WithDeviceData = 0,
    None = WithDeviceData,
    Proprietary = 6
}
