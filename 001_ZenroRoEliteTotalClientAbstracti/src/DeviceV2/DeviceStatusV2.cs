namespace ZenroRo.Elite.TotalClient.Abstractions.DeviceV2;

/// <summary>
/// Offline is 0 and Online is 1; ScheduledMaintenance is fixed at 3, so no member has the value 2.
/// </summary>
public enum DeviceStatusV2
{
    Offline,
    Online,
    ScheduledMaintenance = 3
}
