/*
 * Declares the calls to create, update, read and remove device groups, with separate events for
 * group changes and for membership changes, plus the ISimpleRefreshEvent members.
 */
using ZenroRo.Core.Tools.AsyncEvent;

namespace ZenroRo.Elite.TotalClient.Abstractions.GroupsV2;

public interface IDeviceGroupServiceV2 : ISimpleRefreshEvent
{
    event AsyncEventHandler<DeviceGroupChangedEventArgDTO[]> DeviceGroupChanged;
    event AsyncEventHandler<DeviceGroupMembershipChangedEventArgDTO[]> DeviceGroupMembershipChanged;
    Task<DeviceGroupDTOV2> CreateDeviceGroupAsync(Action<IDeviceGroupUpdateV2> updateaction, CancellationToken cancellationToken = default);
    Task<DeviceGroupDTOV2> UpdateDeviceGroupAsync(string devicegroupUUID, Action<IDeviceGroupUpdateV2> updateaction, CancellationToken cancellationToken = default);
    Task<DeviceGroupDTOV2[]> GetDeviceGroupsAsync(CancellationToken cancellationToken = default);
    /// <summary>
    /// The single-group lookup and the default group lookup may both return null.
    /// </summary>
    Task<DeviceGroupDTOV2?> GetDeviceGroupAsync(string deviceGroupUUID, CancellationToken cancellationToken = default);
    Task RemoveDeviceGroupsAsync(string[] devicegroupUUID, CancellationToken cancellationToken = default);
    /// <summary>
    /// This overload adds a nullable membersretarget_devicegroupUUID alongside the array of group
    /// UUIDs.
    /// </summary>
    Task RemoveDeviceGroupsAsync(string[] devicegroupUUID, string? membersretarget_devicegroupUUID, CancellationToken cancellationToken = default);
    Task<DeviceGroupDTOV2?> GetDefaultDeviceGroupAsync(CancellationToken cancellationToken = default);
}
