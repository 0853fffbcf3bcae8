/*
 * Read-only view of a device group: UUID, code, name, notes and an optional color.
 */
namespace ZenroRo.Elite.TotalClient.Abstractions.GroupsV2;

public interface IDeviceGroup
{
    string DeviceGroupUUID { get; }
    string DeviceGroupCode { get; }
    string DeviceGroupName { get; }
    string DeviceGroupNotes { get; }
    string? DeviceGroupColor { get; }
}
