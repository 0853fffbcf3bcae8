/*
 * Write-only setters for a device group's name, code, notes, color and subscription UUID.
 */
namespace ZenroRo.Elite.TotalClient.Abstractions.GroupsV2;

public interface IDeviceGroupUpdateV2
{
    string DeviceGroupName { set; }
    string DeviceGroupCode { set; }
    string? DeviceGroupNotes { set; }
    string? DeviceGroupColor { set; }
    string? SubscriptionUUID { set; }
}
