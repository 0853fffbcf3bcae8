using System.Diagnostics.CodeAnalysis;
namespace ZenroRo.Elite.TotalClient.Abstractions.DeviceV2;


/// <summary>
/// Represents the network configuration for a device.
/// </summary>
public record Device_NetworkDTOV2
{
    /// <summary>
    /// Gets or sets the IP address of the network.
    /// </summary>
    public required string IPAddress { get; set; }
    /// <summary>
    /// Gets or sets the port number used for network communication.
    /// </summary>
    public ushort Port { get; set; }
    /// <summary>
    /// Gets or sets the physical address of the network.
    /// </summary>
    public required string PhysicalAddress { get; set; }
}

/// <inheritdoc/>
public record Device_NetworkWithGatewayDTOV2 : Device_NetworkDTOV2
{

    /// <summary>
    /// Gets or sets the IP address of the gateway.
    /// </summary>
    public required string GatewayIPAddress { get; set; }
}
