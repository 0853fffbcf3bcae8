/*
 * Describes one device as a mutable record: identity, names, tags, network settings, resolution,
 * program and time zone details, and optional links to a group, design collection and
 * subscription, each held as a UUID string beside the linked record. Record equality compares
 * DeviceTags by list reference, so equal tags in different lists make two devices unequal.
 */
using ZenroRo.Elite.TotalClient.Abstractions;

namespace ZenroRo.Elite.TotalClient.DAL.DeviceModel;
public record DeviceDALV2 : IDatabaseRecordEF, IDeviceUUID
{
    public string DeviceUUID { get; set; }
    public string DeviceName { get; set; }
    public string DeviceCode { get; set; }
    public string DeviceNotes { get; set; }
    public List<string> DeviceTags { get; set; } = new List<string>();
    /// <summary>
    /// Though nullable, both network objects get a new instance per record, so a fresh device holds
    /// empty objects, not null.
    /// </summary>
    public DisplayDeviceNetworkInfoDALV2? EnetDevice { get; set; } = new DisplayDeviceNetworkInfoDALV2();
    public DisplayDeviceNetworkInfoWithGatewayDALV2? LocalNet { get; set; } = new DisplayDeviceNetworkInfoWithGatewayDALV2();
    public string? DeviceGroupUUID { get; set; }
    public DeviceGroupDALV2? DeviceGroup { get; set; }
    /// <summary>
    /// Both timestamps take the UTC construction time; UpdatedUTC changes only when a caller sets
    /// it.
    /// </summary>
    public DateTime AddedUTC { get; set; } = DateTime.UtcNow;
    public DateTime UpdatedUTC { get; set; } = DateTime.UtcNow;
    public string? DesignCollectionUUID { get; set; }
    public DesignCollectionDALV2? DesignCollection { get; set; }
    /// <summary>
    /// Defaults to a zero-by-zero resolution rather than null.
    /// </summary>
    public ResolutionValueTuple? Resolution { get; set; } = new ResolutionValueTuple { Height = 0, Width = 0 };
    public string? SubscriptionUUID { get; set; }
    public SubscriptionDALV2? Subscription { get; set; }
    public string? ProgramVersion { get; set; }
    public string? ExecutablePath { get; set; }
    public string? ParamConfigFilename { get; set; }
    public int? LastLocatorCode { get; set; }
    public string? TimeZoneID { get; set; }
}
