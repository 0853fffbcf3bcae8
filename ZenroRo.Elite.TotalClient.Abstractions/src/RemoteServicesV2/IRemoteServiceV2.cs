/*
 * Sends commands and data to one remote device per call, chosen by deviceUUID. This covers live
 * stock, weather and news data, time and time zone, reboot, software restart and update, ping,
 * screenshots, identity overlay, collection transfer, import and publish, and rotation. Every
 * method takes an explicit timeout plus a cancellation token. Long transfers also take an async
 * progress callback. Results vary between a bare Task, IRemoteOperationResultV2 and typed response
 * DTOs.
 */
using ZenroRo.Core.Tools.BackgroundProgress;
using ZenroRo.Elite.TotalClient.Abstractions.CommonV2;
using ZenroRo.Elite.TotalClient.Abstractions.ElitePlus.LiveData;
using System.IO;

namespace ZenroRo.Elite.TotalClient.Abstractions.RemoteServicesV2;

public interface IRemoteServiceV2
{
    /// <summary>
    /// The three live-data senders return no result, so a failure can only show up as a faulted or
    /// cancelled task.
    /// </summary>
    Task SendStockDataAsync(string deviceUUID, LiveDataResponseDTO data, TimeSpan timeout, CancellationToken cancellationToken = default);
    Task SendWeatherDataAsync(string deviceUUID, LiveDataResponseDTO data, TimeSpan timeout, CancellationToken cancellationToken = default);
    Task SendNewsDataAsync(string deviceUUID, LiveDataNewsResponseDTO data, TimeSpan timeout, CancellationToken cancellationToken = default);

    /// <summary>
    /// Callers read Success, Duration and Exception from the returned result.
    /// </summary>
    Task<IRemoteOperationResultV2> UpdateGMTTimeAsync(string deviceUUID, TimeSpan timeout, CancellationToken cancellationToken = default);
    Task<IRemoteOperationResultV2> UpdateLocalTimeAsync(string deviceUUID, TimeSpan timeout, CancellationToken cancellationToken = default);
    /// <summary>
    /// Unlike the two calls above, this returns its own result type for the conditional update.
    /// </summary>
    Task<RemoteOperationResultUpdateTimeIfNeededDTOV2> UpdateLocalTimeIfNeededAsync(string deviceUUID, TimeSpan timeout, CancellationToken cancellationToken = default);
    Task<IRemoteOperationResultV2> RebootHardwareSystemAsync(string deviceUUID, TimeSpan timeout, CancellationToken cancellationToken = default);
    Task<IRemoteOperationResultV2> RestartSoftwareAsync(string deviceUUID, TimeSpan timeout, CancellationToken cancellationToken = default);
    Task<IRemoteOperationResultV2> PingDeviceAsync(string deviceUUID, TimeSpan timeout, CancellationToken cancellationToken = default);
    Task<AquireScreenShotResponseDTO> AquireNewScreenShotAsync(string deviceUUID, TimeSpan timeout, CancellationToken cancellationToken = default);

    /// <summary>
    /// durration and timeout are both TimeSpan, so swapping them still compiles; keep their order.
    /// </summary>
    Task ShowEliteIdentityOverlayAsync(string deviceUUID, TimeSpan durration, TimeSpan timeout, CancellationToken cancellationToken = default);
    Task ClearEliteIdentityOverlayAsync(string deviceUUID, TimeSpan timeout, CancellationToken cancellationToken = default);

    Task UploadCollection(string deviceUUID, Stream collectionstream, TimeSpan timeout, CancellationToken cancellationToken = default);
    /// <summary>
    /// The progress callback returns Task, so the implementation can await each report before it
    /// continues.
    /// </summary>
    Task<DownloadCollectionResponseWithStreamV2> DownloadCollectionAsync(string deviceUUID, Func<BackgroundProgressDTOs, Task> backgroundprogress, TimeSpan timeout, CancellationToken cancellationToken = default);

    Task<ImportCollectionIfNeededResponse> ImportCollectionIfNeededAsync(string deviceUUID, TimeSpan timeout, CancellationToken cancellationToken = default);
    /// <summary>
    /// This overload of the import above adds a progress callback; both return
    /// ImportCollectionIfNeededResponse.
    /// </summary>
    Task<ImportCollectionIfNeededResponse> ImportCollectionIfNeededAsync(string deviceUUID, Func<BackgroundProgressDTOs, Task> backgroundprogress, TimeSpan timeout, CancellationToken cancellationToken = default);

    Task PublishDesignCollectionToDevicesAsync(string deviceUUID, string designCollectionUUID, TimeSpan timeout, CancellationToken cancellationToken = default);

    /// <summary>
    /// Takes the same inputs as the publish above, plus a progress callback.
    /// </summary>
    Task PublishDesignCollectionToDevicesAsync2(string deviceUUID, string designCollectionUUID, Func<BackgroundProgressDTOs, Task> backgroundprogress, TimeSpan timeout, CancellationToken cancellationToken = default);

    Task<RemoteOperationResultDTOV2> UpdateDeviceSoftwareFromStreamAsync(string deviceUUID, Stream stream, Func<BackgroundProgressDTOs, Task> backgroundprogress, TimeSpan timeout, CancellationToken cancellationToken = default);
    /// <summary>
    /// Adds a preValidatedExeName string before timeout; otherwise it matches the overload above.
    /// </summary>
    Task<RemoteOperationResultDTOV2> UpdateDeviceSoftwareFromStreamAsync(string deviceUUID, Stream stream, 
        Func<BackgroundProgressDTOs, Task> backgroundprogress, string preValidatedExeName, TimeSpan timeout, CancellationToken cancellationToken = default);
    
    Task RefreshDeviceDetailsAsync(string deviceUUID, TimeSpan timeout, CancellationToken cancellationToken = default);
    /// <summary>
    /// Takes two tokens: networkoperationscancellationToken is required and
    /// overallcancellationToken is optional, so network steps and the whole call can be cancelled
    /// separately.
    /// </summary>
    Task<IRemoteOperationResultV2> PingDeviceAsyncV2(string deviceUUID, TimeSpan timeout, CancellationToken networkoperationscancellationToken, CancellationToken overallcancellationToken = default);
    /// <summary>
    /// GetTimeZoneAsync has overloads with and without a progress callback; both return
    /// GetTimeZoneResponseDTO.
    /// </summary>
    Task<GetTimeZoneResponseDTO> GetTimeZoneAsync(string deviceUUID, Func<BackgroundProgressDTOs, Task> backgroundprogress, TimeSpan timeout, CancellationToken cancellationToken = default);

    Task<GetTimeZoneResponseDTO> GetTimeZoneAsync(string deviceUUID, TimeSpan timeout, CancellationToken cancellationToken = default);
    Task SetTimeZoneAsync(string deviceUUID, string timeZoneId, TimeSpan timeout, CancellationToken cancellationToken = default);

    /// <summary>
    /// Takes an Orientations target and returns RemoteOperationResultDTOV2, not the
    /// IRemoteOperationResultV2 used by the restart and ping calls.
    /// </summary>
    Task<RemoteOperationResultDTOV2> SetDeviceRotation(string deviceUUID, Orientations targetRotation,
        Func<BackgroundProgressDTOs, Task> backgroundprogress, TimeSpan timeout, CancellationToken cancellationToken = default);
}
