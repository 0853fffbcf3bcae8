/*
 * Defines network scanning: default ports, a one-off scan of one host or address over given ports
 * with a parallelism limit, and registration of found devices. Scan jobs can be created, started,
 * stopped, marked finished, edited, listed with history and details, and removed. Two async events
 * carry batches of job and job-item changes. ScanStatusesV2 gives each scan outcome a fixed
 * integer.
 */
using ZenroRo.Core.Tools.AsyncEvent;

namespace ZenroRo.Elite.TotalClient.Abstractions.ScannerV2;

public interface IScanningServiceV2 : ISimpleRefreshEvent
{
    event AsyncEventHandler<ScanJobContentChangedEventArgDTO[]> ScanJobContentChanged;
    event AsyncEventHandler<ScanJobItemContentChangedEventArgDTO[]> ScanJobItemContentChanged;

    ushort[] GetDefaultPorts();
    /// <summary>
    /// Ports are ushort, so every value is a valid port number from 0 to 65535.
    /// </summary>
    Task<ScanResultItemDTOV2> ScanAsync(string hostNameOrIPAddress, ushort[] ports, int MaxDegreeOfParallelism, CancellationToken cancellationToken = default);

    Task<ScanRegisterDeviceResponseDTOV2[]> RegisterDevicesAsync(ScanRegisterDeviceRequestDTOV2[] requests, CancellationToken cancellationToken = default);




    #region Create Scan Job

    /// <summary>
    /// Creating a job does not start it; StartScanJobAsync is a separate call that takes the job's
    /// identifier.
    /// </summary>
    Task<CreateScanJobResponseDTO> CreateScanJobAsync(string name, string notes, CreateScanJobRequestItemDTO[] items, CancellationToken cancellationToken = default);

    #endregion



    #region Get Scan Report History

    /// <summary>
    /// GetScanJobHistoryAsync is overloaded: without an identifier it returns a read-only list, and
    /// with one it returns a single entry.
    /// </summary>
    Task<IReadOnlyList<GetScanJobHistoryResponseDTO>> GetScanJobHistoryAsync(CancellationToken cancellationToken = default);
    Task<GetScanJobHistoryResponseDTO> GetScanJobHistoryAsync(string ScanJobUUID, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<GetScanJobDetailsResponseDTO>> GetScanJobDetailsAsync(string ScanJobUUID, CancellationToken cancellationToken = default);

    Task RemoveScanJobAsync(string ScanJobUUID, CancellationToken cancellationToken = default);
    #endregion



    #region Start Scan Job
    Task StartScanJobAsync(string ScanJobUUID, CancellationToken cancellationToken = default);
    #endregion



    #region Stop Scan Job
    /// <summary>
    /// Stop the scan job from processing anymore.
    /// </summary>
    /// <param name="ScanJobUUID"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    Task StopScanJobAsync(string ScanJobUUID, CancellationToken cancellationToken = default);

    /// <summary>
    /// Make sure scan job is finished
    /// </summary>
    /// <param name="ScanJobUUID"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    Task MarkScanJobFinishAsync(string ScanJobUUID, CancellationToken cancellationToken = default);



    #endregion


    #region General Editing

    Task UpdateScanJobItemsAsync(SetScanJobDetailsRequestDTO[] requests, CancellationToken cancellationToken = default);

    #endregion

}

public enum ScanStatusesV2
{
    /// <summary>
    /// Explicit values keep each status number fixed, even if members are reordered or inserted.
    /// </summary>
    Success = 0,
    InvalidHostNameOrIPAddress = 1,
    Timeout = 2,
    Exception = 3,
    UnknownStatus = 4,

    Canceled = 5,
}
