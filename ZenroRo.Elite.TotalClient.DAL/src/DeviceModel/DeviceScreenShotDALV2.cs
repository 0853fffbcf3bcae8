/*
 * Describes one device screenshot. It has its own key, string keys and navigations to a device and
 * a design collection, and content metadata such as type, hash, byte length, resolution and ETag.
 * The constructor sets defaults so a bare instance is usable.
 */
using ZenroRo.Core.Tools;
namespace ZenroRo.Elite.TotalClient.DAL.DeviceModel;

public record DeviceScreenShotDALV2 : IDatabaseRecordEF, IDeviceUUID
{
    public string DeviceScreenShotUUID { get; set; }

    public string DeviceUUID { get; set; }

    public string? ContentType { get; set; }

    public DateTime AddedUTC { get; set; }

    public DateTime UpdatedUTC { get; set; }

    public string Hash { get; set; }

    public long Length { get; set; }

    public string DesignCollectionUUID { get; set; }

    public DesignCollectionDALV2 DesignCollection { get; set; }

    public ResolutionValueTuple Resolution { get; set; }

    public string? ETag { get; set; }

    public DeviceDALV2 Device { get; set; }

    public DeviceScreenShotDALV2()
    {
        DeviceScreenShotUUID = Guid.NewGuid().ToString();

        DeviceUUID = Guid.Empty.ToString();

        AddedUTC = DateTime.UtcNow;

        // These are separate UtcNow reads, so AddedUTC and UpdatedUTC can differ by a tick.
        UpdatedUTC = DateTime.UtcNow;

        Hash = string.Empty;

        Resolution = ResolutionValueTuple.Default;
    }
}
