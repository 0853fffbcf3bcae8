/*
 * Adds an optional gateway IP address to the base network info.
 */
namespace ZenroRo.Elite.TotalClient.DAL.DeviceModel;

public record DisplayDeviceNetworkInfoWithGatewayDALV2
    : DisplayDeviceNetworkInfoDALV2
{
    public string? GatewayIPAddress { get; set; }
}
