/*
 * Serializes remote operations per device by wrapping an IRemoteServiceV2 implementation. Each
 * public method builds a device-specific error message and enters DeviceErrorHandlingWrapperAsync.
 * Inside it, the method takes a keyed lock whose key comes from GetLockKey(deviceUUID), forwards
 * the call to the inner service, and bounds the wait for that call with Task.WaitAsync(timeout,
 * token). Calls for different devices use different keys, so they can run in parallel, while calls
 * for the same device wait on one another. Any exception, including lock, timeout and cancellation
 * failures, is logged, pushed to the device log through deviceService, and rethrown wrapped in a
 * plain Exception.
 */
using ZenroRo.Core.Tools.BackgroundProgress;
using ZenroRo.Core.Tools.Collections;
using ZenroRo.Elite.TotalClient.Abstractions.CommonV2;
using ZenroRo.Elite.TotalClient.Abstractions.DeviceV2;
using ZenroRo.Elite.TotalClient.Abstractions.ElitePlus.LiveData;
using ZenroRo.Elite.TotalClient.Abstractions.RemoteServicesV2;
using Microsoft.Extensions.Logging;

namespace ZenroRo.Elite.TotalClient.RemoveServiceV2
{
    /// <summary>
    /// This class is a decorator for the RemoteServiceV2 class that wraps all the methods in a semaphore to ensure that only
    /// one remote operation could be running against a specific device at a time.
    /// </summary>
    public class ConcurrentRemoteServiceV2 : IRemoteServiceV2
    {
        /// <summary>
        /// Inner service that does the actual remote work. It is declared as the interface, but the
        /// constructor only accepts the concrete RemoteServiceV2 class, so this decorator cannot be
        /// stacked on another IRemoteServiceV2.
        /// </summary>
        private readonly IRemoteServiceV2 service;
        /// <summary>
        /// Used only on the error path, to push a device log entry before the failure is rethrown.
        /// </summary>
        private readonly IDeviceServiceV2 deviceService;
        private readonly ILogger<ConcurrentRemoteServiceV2> logger;
        /// <summary>
        /// Built in the constructor around the injected IKeyedSemaphore. Every public method takes
        /// its per-device lock through this wrapper and never through the injected instance
        /// directly.
        /// </summary>
        private readonly AutoReleasingKeyedSemaphore keyedSemaphore;

        /// <summary>
        /// Fixed 10-second value passed to LockAsync as its timeout argument. It is separate from
        /// the caller's timeout, which bounds only the forwarded service call.
        /// </summary>
        private TimeSpan GetDefaultTimeOut { get => TimeSpan.FromSeconds(10); }

        /// <summary>
        /// The parameter type is the concrete RemoteServiceV2, not IRemoteServiceV2. All four
        /// arguments are checked for null before any field is set.
        /// </summary>
        public ConcurrentRemoteServiceV2(RemoteServiceV2 service, IDeviceServiceV2 deviceService, ILoggerFactory loggerFactory, IKeyedSemaphore keyedSemaphore)
        {
            ArgumentNullException.ThrowIfNull(service, nameof(service));
            ArgumentNullException.ThrowIfNull(deviceService, nameof(deviceService));
            ArgumentNullException.ThrowIfNull(loggerFactory, nameof(loggerFactory));
            ArgumentNullException.ThrowIfNull(keyedSemaphore, nameof(keyedSemaphore));

            this.service = service;
            this.deviceService = deviceService;
            logger = loggerFactory.CreateLogger<ConcurrentRemoteServiceV2>();
            // RemoteServiceDefaults.AutoReleaseTimeOut and a logger of its own are passed to the
            // wrapper. Because the semaphore is wrapped here, each instance of this class holds
            // its own wrapper around the shared injected semaphore.
            this.keyedSemaphore = new AutoReleasingKeyedSemaphore(keyedSemaphore, RemoteServiceDefaults.AutoReleaseTimeOut, loggerFactory.CreateLogger<AutoReleasingKeyedSemaphore>());
        }

        #region "Utils"

        /// <summary>
        /// Builds the lock key by interpolation, so "abc" becomes "remoteservice: device-abc". A
        /// null deviceUUID interpolates as empty and yields "remoteservice: device-", so all null
        /// UUIDs share one key.
        /// </summary>
        private string GetLockKey(string deviceUUID)
        {
            return $"remoteservice: device-{deviceUUID}";
        }

        /// <summary>
        /// Central failure path for every public method. It awaits func and returns its result
        /// untouched on success. On any exception it logs, pushes a device log entry, and throws a
        /// new Exception carrying errorMessage with the original as InnerException. Callers
        /// therefore never see the original exception type at the top level, including
        /// TimeoutException and OperationCanceledException.
        /// </summary>
        private async Task<T> DeviceErrorHandlingWrapperAsync<T>(Func<Task<T>> func, string deviceUUID, string errorMessage, string errorNotes, CancellationToken cancellationToken)
        {
            try
            {
                return await func();
            }
            catch (Exception e)
            {
                // errorMessage is passed as the log message template. Because it is built with
                // interpolation, any braces inside deviceUUID would be read by the logger as
                // placeholders.
                logger.LogError(e, errorMessage);
                // Uses the same cancellationToken as the failed operation. The trailing null fills
                // a parameter of PushDeviceLogAsync that this class never sets. Every caller
                // passes errorMessage for errorNotes as well, so both fields carry the same text.
                await deviceService.PushDeviceLogAsync(e, errorMessage, LogLevel.Error, deviceUUID, errorNotes, null, cancellationToken);

                // Wrapping happens after both logging steps, so the device log entry is written
                // before the caller sees the failure.
                throw new Exception(errorMessage, e);
            }
        }

        /// <summary>
        /// Adapts a result-less operation to the generic overload so both kinds of method share one
        /// catch, log and rethrow path.
        /// </summary>
        private async Task DeviceErrorHandlingWrapperAsync(Func<Task> func, string deviceUUID, string errorMessage, string errorNotes, CancellationToken cancellationToken)
        {
            await DeviceErrorHandlingWrapperAsync(async () =>
            {
                await func();
                // The object is a placeholder return value that exists only to satisfy
                // Func<Task<T>>. It is discarded by the outer await.
                return new object();
            }, deviceUUID, errorMessage, errorNotes, cancellationToken);
        }


        #endregion

        #region Methods

        /// <summary>
        /// Template shared by every public method below: build the message, enter the error
        /// wrapper, lock on the device key, forward to the inner service, and bound the wait with
        /// WaitAsync.
        /// </summary>
        public async Task<AquireScreenShotResponseDTO> AquireNewScreenShotAsync(string deviceUUID, TimeSpan timeout, CancellationToken cancellationToken)
        {
            string errorMessage = $"Error acquiring screenshot for device {deviceUUID}";
            return await DeviceErrorHandlingWrapperAsync(async () =>
            {
                // The lock is taken inside the wrapper lambda, so a failure while acquiring it is
                // also logged and wrapped. LockAsync is not given the cancellation token, only the
                // 10-second value. The returned handle is disposed when the using block ends, on
                // success or on exception.
                using (await keyedSemaphore.LockAsync(GetLockKey(deviceUUID), GetDefaultTimeOut))
                {
                    // The caller's timeout is passed both to the inner service and to WaitAsync.
                    // WaitAsync starts counting only after the lock is held, so time spent waiting
                    // for the lock is not deducted. For example, a 30-second timeout allows 30
                    // seconds for the call after the lock is acquired. When WaitAsync gives up it
                    // throws TimeoutException. That stops the wait here; WaitAsync itself does not
                    // cancel the forwarded call.
                    return await service.AquireNewScreenShotAsync(deviceUUID, timeout, cancellationToken).WaitAsync(timeout, cancellationToken);
                }
            }, deviceUUID, errorMessage, errorMessage, cancellationToken);
        }

        /// <summary>
        /// Returns no result. It runs through the Func&lt;Task&gt; wrapper overload and is locked
        /// the same way as the other calls.
        /// </summary>
        public async Task ClearEliteIdentityOverlayAsync(string deviceUUID, TimeSpan timeout, CancellationToken cancellationToken)
        {
            string errorMessage = $"Error clearing identity overlay for device {deviceUUID}";
            await DeviceErrorHandlingWrapperAsync(async () =>
            {
                using (await keyedSemaphore.LockAsync(GetLockKey(deviceUUID), GetDefaultTimeOut))
                {
                    await service.ClearEliteIdentityOverlayAsync(deviceUUID, timeout, cancellationToken).WaitAsync(timeout, cancellationToken);
                }
            }, deviceUUID, errorMessage, errorMessage, cancellationToken);
        }

        /// <summary>
        /// The progress callback is handed unchanged to the inner service, so any progress it
        /// reports happens while this device's lock is held.
        /// </summary>
        public async Task<DownloadCollectionResponseWithStreamV2> DownloadCollectionAsync(string deviceUUID, Func<BackgroundProgressDTOs, Task> backgroundprogress, TimeSpan timeout, CancellationToken cancellationToken)
        {
            string errorMessage = $"Error downloading collection for device {deviceUUID}";
            return await DeviceErrorHandlingWrapperAsync(async () =>
            {
                using (await keyedSemaphore.LockAsync(GetLockKey(deviceUUID), GetDefaultTimeOut))
                {
                    return await service.DownloadCollectionAsync(deviceUUID, backgroundprogress, timeout, cancellationToken).WaitAsync(timeout, cancellationToken);
                }
            }, deviceUUID, errorMessage, errorMessage, cancellationToken);
        }

        /// <summary>
        /// Overload without a progress callback. It locks and forwards independently instead of
        /// delegating to the overload that takes a callback.
        /// </summary>
        public async Task<ImportCollectionIfNeededResponse> ImportCollectionIfNeededAsync(string deviceUUID, TimeSpan timeout, CancellationToken cancellationToken)
        {
            string errorMessage = $"Error importing collection for device {deviceUUID}";
            return await DeviceErrorHandlingWrapperAsync(async () =>
            {
                using (await keyedSemaphore.LockAsync(GetLockKey(deviceUUID), GetDefaultTimeOut))
                {
                    return await service.ImportCollectionIfNeededAsync(deviceUUID, timeout, cancellationToken).WaitAsync(timeout, cancellationToken);
                }
            }, deviceUUID, errorMessage, errorMessage, cancellationToken);
        }

        public async Task<IRemoteOperationResultV2> PingDeviceAsync(string deviceUUID, TimeSpan timeout, CancellationToken cancellationToken)
        {
            string errorMessage = $"Error pinging device {deviceUUID}";
            return await DeviceErrorHandlingWrapperAsync(async () =>
            {
                using (await keyedSemaphore.LockAsync(GetLockKey(deviceUUID), GetDefaultTimeOut))
                {
                    return await service.PingDeviceAsync(deviceUUID, timeout, cancellationToken).WaitAsync(timeout, cancellationToken);
                }
            }, deviceUUID, errorMessage, errorMessage, cancellationToken);
        }

        /// <summary>
        /// Takes two tokens. networkoperationscancellationToken goes only to the inner service.
        /// overallcancellationToken controls WaitAsync and is also the token used when pushing the
        /// device log on failure.
        /// </summary>
        public async Task<IRemoteOperationResultV2> PingDeviceAsyncV2(string deviceUUID, TimeSpan timeout, CancellationToken networkoperationscancellationToken, CancellationToken overallcancellationToken)
        {
            string errorMessage = $"Error pinging device {deviceUUID}";
            return await DeviceErrorHandlingWrapperAsync(async () =>
            {
                using (await keyedSemaphore.LockAsync(GetLockKey(deviceUUID), GetDefaultTimeOut))
                {
                    // Cancelling only the network token does not end this wait directly. The wait
                    // ends only when the inner call finishes, the timeout elapses, or the overall
                    // token is cancelled.
                    return await service.PingDeviceAsyncV2(deviceUUID, timeout, networkoperationscancellationToken, overallcancellationToken).WaitAsync(timeout, overallcancellationToken);
                }
            }, deviceUUID, errorMessage, errorMessage, overallcancellationToken);
        }

        /// <summary>
        /// designCollectionUUID is forwarded as is. The lock key depends only on deviceUUID, so
        /// publishing different collections to one device still runs one at a time.
        /// </summary>
        public async Task PublishDesignCollectionToDevicesAsync(string deviceUUID, string designCollectionUUID, TimeSpan timeout, CancellationToken cancellationToken)
        {
            string errorMessage = $"Error publishing design collection to device {deviceUUID}";
            await DeviceErrorHandlingWrapperAsync(async () =>
            {
                using (await keyedSemaphore.LockAsync(GetLockKey(deviceUUID), GetDefaultTimeOut))
                {
                    await service.PublishDesignCollectionToDevicesAsync(deviceUUID, designCollectionUUID, timeout, cancellationToken).WaitAsync(timeout, cancellationToken);
                }
            }, deviceUUID, errorMessage, errorMessage, cancellationToken);
        }

        /// <summary>
        /// The progress callback is nullable here and is forwarded without a null check, so
        /// handling a null callback is left to the inner service.
        /// </summary>
        public async Task PublishDesignCollectionToDevicesAsync2(string deviceUUID, string designCollectionUUID, Func<BackgroundProgressDTOs, Task>? backgroundprogress, TimeSpan timeout, CancellationToken cancellationToken)
        {
            string errorMessage = $"Error publishing design collection to device {deviceUUID}";
            await DeviceErrorHandlingWrapperAsync(async () =>
            {
                using (await keyedSemaphore.LockAsync(GetLockKey(deviceUUID), GetDefaultTimeOut))
                {
                    await service.PublishDesignCollectionToDevicesAsync2(deviceUUID, designCollectionUUID, backgroundprogress, timeout, cancellationToken).WaitAsync(timeout, cancellationToken);
                }
            }, deviceUUID, errorMessage, errorMessage, cancellationToken);
        }

        /// <summary>
        /// A reboot is serialized with every other operation on the same device key, so a ping or
        /// data push queued after it waits until the reboot call returns or times out.
        /// </summary>
        public async Task<IRemoteOperationResultV2> RebootHardwareSystemAsync(string deviceUUID, TimeSpan timeout, CancellationToken cancellationToken)
        {
            string errorMessage = $"Error rebooting hardware system for device {deviceUUID}";
            return await DeviceErrorHandlingWrapperAsync(async () =>
            {
                using (await keyedSemaphore.LockAsync(GetLockKey(deviceUUID), GetDefaultTimeOut))
                {
                    return await service.RebootHardwareSystemAsync(deviceUUID, timeout, cancellationToken).WaitAsync(timeout, cancellationToken);
                }
            }, deviceUUID, errorMessage, errorMessage, cancellationToken);
        }

        /// <summary>
        /// No result is returned. Any refreshed details stay with the inner service or the device,
        /// and this class keeps no copy.
        /// </summary>
        public async Task RefreshDeviceDetailsAsync(string deviceUUID, TimeSpan timeout, CancellationToken cancellationToken)
        {
            string errorMessage = $"Error refreshing device details for device {deviceUUID}";
            await DeviceErrorHandlingWrapperAsync(async () =>
            {
                using (await keyedSemaphore.LockAsync(GetLockKey(deviceUUID), GetDefaultTimeOut))
                {
                    await service.RefreshDeviceDetailsAsync(deviceUUID, timeout, cancellationToken).WaitAsync(timeout, cancellationToken);
                }
            }, deviceUUID, errorMessage, errorMessage, cancellationToken);
        }

        /// <summary>
        /// The result object from the inner service is returned untouched.
        /// </summary>
        public async Task<IRemoteOperationResultV2> RestartSoftwareAsync(string deviceUUID, TimeSpan timeout, CancellationToken cancellationToken)
        {
            string errorMessage = $"Error restarting software for device {deviceUUID}";
            return await DeviceErrorHandlingWrapperAsync(async () =>
            {
                using (await keyedSemaphore.LockAsync(GetLockKey(deviceUUID), GetDefaultTimeOut))
                {
                    return await service.RestartSoftwareAsync(deviceUUID, timeout, cancellationToken).WaitAsync(timeout, cancellationToken);
                }
            }, deviceUUID, errorMessage, errorMessage, cancellationToken);
        }

        /// <summary>
        /// data is forwarded without validation. A null DTO reaches the inner service inside the
        /// lock.
        /// </summary>
        public async Task SendNewsDataAsync(string deviceUUID, LiveDataNewsResponseDTO data, TimeSpan timeout, CancellationToken cancellationToken)
        {
            string errorMessage = $"Error sending news data to device {deviceUUID}";
            await DeviceErrorHandlingWrapperAsync(async () =>
            {
                using (await keyedSemaphore.LockAsync(GetLockKey(deviceUUID), GetDefaultTimeOut))
                {
                    await service.SendNewsDataAsync(deviceUUID, data, timeout, cancellationToken).WaitAsync(timeout, cancellationToken);
                }
            }, deviceUUID, errorMessage, errorMessage, cancellationToken);
        }

        /// <summary>
        /// Stock and weather data use the same LiveDataResponseDTO type. The two methods differ
        /// only in the inner call and the error text.
        /// </summary>
        public async Task SendStockDataAsync(string deviceUUID, LiveDataResponseDTO data, TimeSpan timeout, CancellationToken cancellationToken)
        {
            string errorMessage = $"Error sending stock data to device {deviceUUID}";
            await DeviceErrorHandlingWrapperAsync(async () =>
            {
                using (await keyedSemaphore.LockAsync(GetLockKey(deviceUUID), GetDefaultTimeOut))
                {
                    await service.SendStockDataAsync(deviceUUID, data, timeout, cancellationToken).WaitAsync(timeout, cancellationToken);
                }
            }, deviceUUID, errorMessage, errorMessage, cancellationToken);
        }

        /// <summary>
        /// Same locking and wrapping as SendStockDataAsync, with its own error message.
        /// </summary>
        public async Task SendWeatherDataAsync(string deviceUUID, LiveDataResponseDTO data, TimeSpan timeout, CancellationToken cancellationToken)
        {
            string errorMessage = $"Error sending weather data to device {deviceUUID}";
            await DeviceErrorHandlingWrapperAsync(async () =>
            {
                using (await keyedSemaphore.LockAsync(GetLockKey(deviceUUID), GetDefaultTimeOut))
                {
                    await service.SendWeatherDataAsync(deviceUUID, data, timeout, cancellationToken).WaitAsync(timeout, cancellationToken);
                }
            }, deviceUUID, errorMessage, errorMessage, cancellationToken);
        }

        /// <summary>
        /// durration is the display length passed to the inner service. It is unrelated to timeout,
        /// which only bounds how long this method waits.
        /// </summary>
        public async Task ShowEliteIdentityOverlayAsync(string deviceUUID, TimeSpan durration, TimeSpan timeout, CancellationToken cancellationToken)
        {
            string errorMessage = $"Error showing identity overlay for device {deviceUUID}";
            await DeviceErrorHandlingWrapperAsync(async () =>
            {
                using (await keyedSemaphore.LockAsync(GetLockKey(deviceUUID), GetDefaultTimeOut))
                {
                    await service.ShowEliteIdentityOverlayAsync(deviceUUID, durration, timeout, cancellationToken).WaitAsync(timeout, cancellationToken);
                }
            }, deviceUUID, errorMessage, errorMessage, cancellationToken);
        }

        /// <summary>
        /// The stream is passed through while the lock is held. This method neither disposes nor
        /// repositions it, so the caller keeps ownership.
        /// </summary>
        public async Task<RemoteOperationResultDTOV2> UpdateDeviceSoftwareFromStreamAsync(string deviceUUID, Stream stream, Func<BackgroundProgressDTOs, Task> backgroundprogress, TimeSpan timeout, CancellationToken cancellationToken)
        {
            string errorMessage = $"Error updating device software for device {deviceUUID}";
            return await DeviceErrorHandlingWrapperAsync(async () =>
            {
                using (await keyedSemaphore.LockAsync(GetLockKey(deviceUUID), GetDefaultTimeOut))
                {
                    return await service.UpdateDeviceSoftwareFromStreamAsync(deviceUUID, stream, backgroundprogress, timeout, cancellationToken).WaitAsync(timeout, cancellationToken);
                }
            }, deviceUUID, errorMessage, errorMessage, cancellationToken);
        }

        /// <summary>
        /// Overload that also forwards preValidatedExeName. It uses the same error text as the
        /// overload without it, so logs cannot tell the two overloads apart.
        /// </summary>
        public async Task<RemoteOperationResultDTOV2> UpdateDeviceSoftwareFromStreamAsync(string deviceUUID, Stream stream, Func<BackgroundProgressDTOs, Task> backgroundprogress, string preValidatedExeName, TimeSpan timeout, CancellationToken cancellationToken)
        {
            string errorMessage = $"Error updating device software for device {deviceUUID}";
            return await DeviceErrorHandlingWrapperAsync(async () =>
            {
                using (await keyedSemaphore.LockAsync(GetLockKey(deviceUUID), GetDefaultTimeOut))
                {
                    return await service.UpdateDeviceSoftwareFromStreamAsync(deviceUUID, stream, backgroundprogress, preValidatedExeName, timeout, cancellationToken).WaitAsync(timeout, cancellationToken);
                }
            }, deviceUUID, errorMessage, errorMessage, cancellationToken);
        }

        /// <summary>
        /// The result from the inner service is returned as IRemoteOperationResultV2. Failures
        /// carry the GMT-specific message.
        /// </summary>
        public async Task<IRemoteOperationResultV2> UpdateGMTTimeAsync(string deviceUUID, TimeSpan timeout, CancellationToken cancellationToken)
        {
            string errorMessage = $"Error updating GMT time for device {deviceUUID}";
            return await DeviceErrorHandlingWrapperAsync(async () =>
            {
                using (await keyedSemaphore.LockAsync(GetLockKey(deviceUUID), GetDefaultTimeOut))
                {
                    return await service.UpdateGMTTimeAsync(deviceUUID, timeout, cancellationToken).WaitAsync(timeout, cancellationToken);
                }
            }, deviceUUID, errorMessage, errorMessage, cancellationToken);
        }

        /// <summary>
        /// Shares its lock key with UpdateLocalTimeIfNeededAsync, so the two cannot overlap on one
        /// device.
        /// </summary>
        public async Task<IRemoteOperationResultV2> UpdateLocalTimeAsync(string deviceUUID, TimeSpan timeout, CancellationToken cancellationToken)
        {
            string errorMessage = $"Error updating local time for device {deviceUUID}";
            return await DeviceErrorHandlingWrapperAsync(async () =>
            {
                using (await keyedSemaphore.LockAsync(GetLockKey(deviceUUID), GetDefaultTimeOut))
                {
                    return await service.UpdateLocalTimeAsync(deviceUUID, timeout, cancellationToken).WaitAsync(timeout, cancellationToken);
                }
            }, deviceUUID, errorMessage, errorMessage, cancellationToken);
        }

        /// <summary>
        /// Uses the same error text as UpdateLocalTimeAsync, so device logs do not show which of
        /// the two failed.
        /// </summary>
        public async Task<RemoteOperationResultUpdateTimeIfNeededDTOV2> UpdateLocalTimeIfNeededAsync(string deviceUUID, TimeSpan timeout, CancellationToken cancellationToken)
        {
            string errorMessage = $"Error updating local time for device {deviceUUID}";
            return await DeviceErrorHandlingWrapperAsync(async () =>
            {

                using (await keyedSemaphore.LockAsync(GetLockKey(deviceUUID), GetDefaultTimeOut))
                {
                    return await service.UpdateLocalTimeIfNeededAsync(deviceUUID, timeout, cancellationToken).WaitAsync(timeout, cancellationToken);
                }
            }, deviceUUID, errorMessage, errorMessage, cancellationToken);
        }

        /// <summary>
        /// collectionstream is handed to the inner service inside the lock and is not disposed
        /// here.
        /// </summary>
        public async Task UploadCollection(string deviceUUID, Stream collectionstream, TimeSpan timeout, CancellationToken cancellationToken)
        {
            string errorMessage = $"Error uploading collection for device {deviceUUID}";

            await DeviceErrorHandlingWrapperAsync(async () =>
            {
                using (await keyedSemaphore.LockAsync(GetLockKey(deviceUUID), GetDefaultTimeOut))
                {
                    await service.UploadCollection(deviceUUID, collectionstream, timeout, cancellationToken).WaitAsync(timeout, cancellationToken);
                }
            }, deviceUUID, errorMessage, errorMessage, cancellationToken);
        }

        /// <summary>
        /// Main time-zone read, and the only one of the two overloads that takes the lock.
        /// </summary>
        public async Task<GetTimeZoneResponseDTO> GetTimeZoneAsync(string deviceUUID, Func<BackgroundProgressDTOs, Task> backgroundprogress, TimeSpan timeout, CancellationToken cancellationToken)
        {
            string errorMessage = $"Error getting time zone for device {deviceUUID}";
            return await DeviceErrorHandlingWrapperAsync(async () =>
            {
                using (await keyedSemaphore.LockAsync(GetLockKey(deviceUUID), GetDefaultTimeOut))
                {
                    return await service.GetTimeZoneAsync(deviceUUID, backgroundprogress, timeout, cancellationToken).WaitAsync(timeout, cancellationToken);
                }
            }, deviceUUID, errorMessage, errorMessage, cancellationToken);
        }

        /// <summary>
        /// Supplies a no-op progress callback and delegates to the overload above. This overload
        /// takes no lock itself, so the lock is acquired exactly once, inside the called overload.
        /// </summary>
        public async Task<GetTimeZoneResponseDTO> GetTimeZoneAsync(string deviceUUID, TimeSpan timeout, CancellationToken cancellationToken)
        {
            return await GetTimeZoneAsync(deviceUUID, (x) => Task.CompletedTask, timeout, cancellationToken);
        }

        /// <summary>
        /// timeZoneId is forwarded without validation. Only deviceUUID affects the lock key and the
        /// error text.
        /// </summary>
        public async Task SetTimeZoneAsync(string deviceUUID, string timeZoneId, TimeSpan timeout, CancellationToken cancellationToken)
        {
            string errorMessage = $"Error setting time zone for device {deviceUUID}";
            await DeviceErrorHandlingWrapperAsync(async () =>
            {
                using (await keyedSemaphore.LockAsync(GetLockKey(deviceUUID), GetDefaultTimeOut))
                {
                    await service.SetTimeZoneAsync(deviceUUID, timeZoneId, timeout, cancellationToken).WaitAsync(timeout, cancellationToken);
                }
            }, deviceUUID, errorMessage, errorMessage, cancellationToken);
        }

        /// <summary>
        /// The error text says "rotating screen", matching the operation, even though the method
        /// name mentions device rotation. The nullable progress callback is forwarded as given.
        /// </summary>
        public async Task<RemoteOperationResultDTOV2> SetDeviceRotation(string deviceUUID, Orientations targetRotation, Func<BackgroundProgressDTOs, Task>? backgroundprogress, TimeSpan timeout, CancellationToken cancellationToken)
        {
            string errorMessage = $"Error rotating screen for device {deviceUUID}";
            return await DeviceErrorHandlingWrapperAsync(async () =>
            {
                using (await keyedSemaphore.LockAsync(GetLockKey(deviceUUID), GetDefaultTimeOut))
                {
                    return await service.SetDeviceRotation(deviceUUID, targetRotation, backgroundprogress, timeout, cancellationToken).WaitAsync(timeout, cancellationToken);
                }
            }, deviceUUID, errorMessage, errorMessage, cancellationToken);
        }

        /// <summary>
        /// Progress-reporting counterpart of the earlier ImportCollectionIfNeededAsync. It uses the
        /// same lock key and error text, so both overloads are serialized against each other.
        /// </summary>
        public async Task<ImportCollectionIfNeededResponse> ImportCollectionIfNeededAsync(string deviceUUID, Func<BackgroundProgressDTOs, Task> backgroundprogress, TimeSpan timeout, CancellationToken cancellationToken)
        {
            string errorMessage = $"Error importing collection for device {deviceUUID}";
            return await DeviceErrorHandlingWrapperAsync(async () =>
            {
                using (await keyedSemaphore.LockAsync(GetLockKey(deviceUUID), GetDefaultTimeOut))
                {
                    return await service.ImportCollectionIfNeededAsync(deviceUUID, backgroundprogress, timeout, cancellationToken).WaitAsync(timeout, cancellationToken);
                }
            }, deviceUUID, errorMessage, errorMessage, cancellationToken);
        }

        #endregion  
    }
}
