/*
 * Write-only setters through which a create or update action sets a device's fields.
 */
using ZenroRo.Core.Tools.Collections;
using ZenroRo.Elite.TotalClient.Abstractions.CommonV2;
using System.Runtime.CompilerServices;

namespace ZenroRo.Elite.TotalClient.Abstractions.DeviceV2;

public interface IDeviceUpdateV2
{
    string DeviceName { set; }
    string DeviceCode { set; }
    string? DeviceNotes { set; }
    ValueList<string>? DeviceTags { set; }
    string DeviceGroupUUID { set; }
    /// <summary>
    /// The ENET and local network settings are assigned as actions over the nested interfaces
    /// below, not as plain values.
    /// </summary>
    Action<NetworkInfoUpdateDALV2> ENet { set; }
    Action<NetworkInfoUpdateWithGatewayDALV2> LocalNet { set; }
    string? DesignCollectionUUID { set; }
    string? SubscriptionUUID { set; }
    string? ProductVersion { set; }
    string? ExecutablePath { set; }
    string? ParamConfigFilename { set; }
    ResolutionDTOV2? Resolution { set; }
    int? LocatorCode { set; }
    string? TimeZoneID { set; }


    /// <summary>
    /// Setters for an IP address, a port and an optional physical address; the gateway variant adds
    /// a gateway IP address.
    /// </summary>
    public interface NetworkInfoUpdateDALV2
    {
        string IPAddress { set; }
        ushort Port { set; }
        string? PhysicalAddress { set; }
    }

    public interface NetworkInfoUpdateWithGatewayDALV2 : NetworkInfoUpdateDALV2
    {
        string GatewayIPAddress { set; }
    }
}
