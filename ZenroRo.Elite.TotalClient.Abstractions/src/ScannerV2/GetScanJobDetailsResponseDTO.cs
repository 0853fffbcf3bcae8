/*
 * Details of one item within a scan job: target, ports, timing, SSH ports found, device UUIDs
 * grouped as new, existing or missing, and retry count.
 */
using ZenroRo.Core.Tools.Collections;
using System;

namespace ZenroRo.Elite.TotalClient.Abstractions.ScannerV2
{
    /// <summary>
    /// FinishedUTC is the only nullable timestamp, so an item can be reported while still
    /// unfinished.
    /// </summary>
    public record GetScanJobDetailsResponseDTO(string ScanJobUUID, string ScanJobItemUUID, string IPAddressOrHostName,
        ValueList<ushort> Ports, DateTime StartedUTC, DateTime? FinishedUTC, ValueList<ushort> SSHPorts,
        ValueList<string> NewDeviceUUIDs, ValueList<string> ExistingDeviceUUIDs, ValueList<string> MissingDeviceUUIDs,
        int RetryCount);
}
