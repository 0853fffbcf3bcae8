/*
 * Event record pairing a group UUID and CrudOperations value, timestamped in UTC at construction
 * unless init overrides it.
 */
using ZenroRo.Elite.TotalClient.Abstractions.CommonV2;

namespace ZenroRo.Elite.TotalClient.Abstractions.GroupsV2
{
    public record DeviceGroupChangedEventArgDTO(string DeviceGroupUUID, CrudOperations Operations)
    {
        public DateTime When { get; init; } = DateTime.UtcNow;
    }
}
