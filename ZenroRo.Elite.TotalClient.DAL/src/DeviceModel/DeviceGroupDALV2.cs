/*
 * Describes a device group as a mutable record with name, code, notes, colour, a default flag,
 * timestamps and an optional subscription link kept as a UUID string plus the linked record.
 */
using ZenroRo.Elite.TotalClient.Abstractions;
using ZenroRo.Elite.TotalClient.Abstractions.GroupsV2;

namespace ZenroRo.Elite.TotalClient.DAL.DeviceModel;
public record DeviceGroupDALV2 : IDatabaseRecordEF, IDeviceGroup
{
    public string DeviceGroupUUID { get; set; }
    public string DeviceGroupName { get; set; }
    public string DeviceGroupCode { get; set; }
    /// <summary>
    /// Notes and colour start with values, while UUID, name and code stay null until assigned.
    /// </summary>
    public string DeviceGroupNotes { get; set; } = string.Empty;
    public string DeviceGroupColor { get; set; } = "#000000";
    public DateTime AddedUTC { get; set; } = DateTime.UtcNow;
    public DateTime UpdatedUTC { get; set; } = DateTime.UtcNow;
    public bool DeviceGroupIsDefault { get; set; }
    public string? SubscriptionUUID { get; set; }
    public SubscriptionDALV2? Subscription { get; set; }
}
