/*
 * One scan-job request item: target host names or IP addresses, plus ports.
 */
using ZenroRo.Core.Tools.Collections;

namespace ZenroRo.Elite.TotalClient.Abstractions.ScannerV2
{
    public record CreateScanJobRequestItemDTO(ValueList<string> HostNameOrIPAddresses, ValueList<ushort> Ports);
}
