/*
 * Holds a device's optional IP address, port and physical address.
 */
namespace ZenroRo.Elite.TotalClient.DAL.DeviceModel;

public record DisplayDeviceNetworkInfoDALV2
{
    public string? IPAddress { get; set; }

    public ushort Port { get; set; }

    public string? PhysicalAddress { get; set; }
}
