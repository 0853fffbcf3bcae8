/*
 * Records a device status at a moment, keyed by its own GUID string and tied to a device by
 * DeviceUUID and the Device navigation.
 */
using ZenroRo.Core.Tools;
namespace ZenroRo.Elite.TotalClient.DAL.DeviceModel;

public record DeviceUptimeLogDALV2 : IDatabaseRecordEF, IDeviceUUID
{
    public string DeviceUptimeLogUUID { get; set; }

    public DateTime When { get; set; }

    public DeviceStatusDALV2 Status { get; set; }

    public DateTime AddedUTC { get; set; }

    public DateTime UpdatedUTC { get; set; }

    public string DeviceUUID { get; set; }

    public DeviceDALV2 Device { get; set; }

    public DeviceUptimeLogDALV2()
    {
        DeviceUptimeLogUUID = Guid.NewGuid().ToString();

        // When defaults to the construction time in UTC, like the audit stamps.
        When = DateTime.UtcNow;

        AddedUTC = DateTime.UtcNow;

        UpdatedUTC = DateTime.UtcNow;

        DeviceUUID = Guid.Empty.ToString();
    }
}
