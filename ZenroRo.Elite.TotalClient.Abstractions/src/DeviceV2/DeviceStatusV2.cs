namespace ZenroRo.Elite.TotalClient.Abstractions.DeviceV2;

/// <summary>
/// Offline is 0 and Online is 1; ScheduledMaintenance is fixed at 3, so no member has the value 2.
/// </summary>
public enum DeviceStatusV2
{
    Offline,
    Online,
    ScheduledMaintenance = 3,
    // States the screens and jobs name; Maintenance fills the free value 2, Available is Online.
    Maintenance = 2,
    Stale = 4,
    Restarting = 5,
    Uploading = 6,
    UpgradingSoftware = 7,
    Sleeping = 8,
    Testing = 9,
    Available = Online
}
