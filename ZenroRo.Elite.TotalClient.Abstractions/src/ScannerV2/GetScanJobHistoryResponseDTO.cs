using ZenroRo.Elite.TotalClient.Abstractions.CommonV2;
using System;
using System.Text.Json.Serialization;

namespace ZenroRo.Elite.TotalClient.Abstractions.ScannerV2
{
    /// <summary>
    /// Transfer a history entry of a task to client side.
    /// </summary>
    /// <param name="ScanJobUUID">ID of this job</param>
    /// <param name="Name">Name of this job</param>
    /// <param name="Notes">Notes</param>
    /// <param name="CreatedUTC">Date time when this job was created or modified.</param>
    /// <param name="FinishedUTC">Datetime when this job was finished.</param>
    /// <param name="PercentComplete">This job was this percent completed.</param>
    /// <param name="NumberOfAddresses">Number of addresses</param>
    /// <param name="NumberOfPorts">Number of ports to test</param>
    /// <param name="NumberOfNewDevices">Number of discovered devices</param>
    /// <param name="IsRunning">Enables polling.<br></br>
    /// <c>true</c>: This ScanJob is currently performed by another device or user. Polling should be enabled.<br></br>
    /// <c>false</c>: This ScanJob has been finished.
    /// </param>
    public record GetScanJobHistoryResponseDTO(
        string ScanJobUUID,
        string Name,
        string Notes,
        DateTime CreatedUTC,
        DateTime? FinishedUTC,
        double PercentComplete,
        int NumberOfAddresses,
        int NumberOfPorts,
        int NumberOfNewDevices,
        int NumberOfExistingDevices,
        int NumberOfMissingDevices,
        bool IsRunning);
}
