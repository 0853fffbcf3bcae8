/*
 * Takes device group changes, both group records and membership changes, through synchronous void
 * calls; FlushAsync is the only asynchronous member.
 */
using ZenroRo.Elite.TotalClient.Abstractions.CommonV2;

namespace ZenroRo.Elite.TotalClient.Abstractions.GroupsV2;

public interface IDeviceGroupEventPublisherServiceV2
{
    Task FlushAsync(CancellationToken none = default);
    void OnDeviceGroupChanged(string DeviceGroupUUID, CrudOperations crud);
    void OnDeviceGroupMembershipChanged(DeviceGroupMembershipChangedEventArgDTO[] items);
    void OnDeviceGroupChanged(DeviceGroupChangedEventArgDTO[] items, bool WithParentUpdate);
}
