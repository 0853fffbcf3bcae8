/*
 * Request that sets one scan job item's start and finish times, SSH ports, its new, existing and
 * missing device UUIDs, and its retry count. The times are nullable, so either can stay unset.
 */
using System;
using ZenroRo.Core.Tools.Collections;
namespace ZenroRo.Elite.TotalClient.Abstractions.ScannerV2
{
    public record SetScanJobDetailsRequestDTO(
        string ScanJobUUID,
        string ScanJobItemUUID,
        DateTime? StartedUTC,
        DateTime? FinishedUTC,
        ValueList<ushort> SSHPorts,
        ValueList<string> NewDeviceUUIDs,
        ValueList<string> ExistingDeviceUUIDs,
        ValueList<string> MissingDeviceUUIDs,
        int RetryCount);
}
