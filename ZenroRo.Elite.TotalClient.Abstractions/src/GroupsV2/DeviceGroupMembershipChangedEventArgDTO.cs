using ZenroRo.Elite.TotalClient.Abstractions.CommonV2;

namespace ZenroRo.Elite.TotalClient.Abstractions.GroupsV2
{
    /// <summary>
    /// Event argument that is dispatched when a device is added or removed from a group
    /// </summary>
    public record DeviceGroupMembershipChangedEventArgDTO(string DeviceGroupUUID, string DeviceUUID, CrudOperations Operations)
    {
        /// <summary>
        /// Defaults to the UTC time of construction, so it records when the event argument was
        /// created, not when it was handled.
        /// </summary>
        public DateTime When { get; init; } = DateTime.UtcNow;
    }
}
