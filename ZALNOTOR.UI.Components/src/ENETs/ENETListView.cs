/*
 * Immutable record of one ENET's addresses, ports, device counts and UUID; its strings and port
 * array default to empty rather than null.
 */
namespace ZALNOTOR.UI.Components.Components.ENETs;

public record ENETListView
{
    public string PhysicalAddress { get; init; } = string.Empty;
    public string IPAddress { get; init; } = string.Empty;
    public ushort[] PortsInUse { get; init; } = [];
    public int NumberOfDevices { get; init; }
    public int DevicesOnline { get; init; }
    public string EnetUUID { get; init; } = string.Empty;
}
