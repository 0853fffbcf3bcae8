/*
 * Runs remote operations against a single device over a client context from the factory: showing
 * and clearing a locator overlay, restarting the display software, refreshing stored device
 * details, and importing the device's active design into the design collection store. Most public
 * entry points link the caller's token with a timeout, reject devices flagged as unsupported, and
 * run the device call through a wrapper that records the device as Online after success or Offline
 * after failure. Import first looks the design up by a hash read from the live device. If the hash
 * is unsupported or unknown, it downloads the design zip and finds or creates a collection under a
 * per-hash lock. It then links the device to that collection and marks the collection read-only,
 * reporting each step as a progress task timed by a stopwatch.
 */
using ZenroRo.Core.Tools.BackgroundProgress;
using ZenroRo.Core.Tools.Collections;
using ZenroRo.Elite.TotalClient.Abstractions.RemoteServicesV2;
using ZenroRo.ElitePI.DesignerV2;
using ZenroRo.ElitePI.DesignerV2.Abstractions;
using ZenroRo.ElitePI.DesignerV2.StorageProviders;
using ZenroRo.ElitePI.DesignerV2.StorageProviders.Compressed;
using ZenroRo.Network.SSHHelper;
using Microsoft.Extensions.Logging;
using Polly;
using Renci.SshNet;
using Renci.SshNet.Common;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using static ZenroRo.Core.Tools.BackgroundProgress.BackgroundProgressHelper;

namespace ZenroRo.Elite.TotalClient.RemoveServiceV2
{
    public partial class RemoteServiceV2 : ZenroRo.Elite.TotalClient.Abstractions.RemoteServicesV2.IRemoteServiceV2
    {
/// <summary>
/// The timeout is applied with CancelAfter on a source linked to the caller's token, so either one
/// cancels the work. BlockUnsupportedAsync runs outside the try, so its NotSupportedException
/// reaches the caller. Failures while showing the overlay or taking the screenshot, including
/// timeout cancellation, are only logged at debug level and never surface.
/// </summary>
public async System.Threading.Tasks.Task ShowEliteIdentityOverlayAsync(string deviceUUID, System.TimeSpan duration, System.TimeSpan timeout, System.Threading.CancellationToken cancellationToken_outer) { using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken_outer); System.Threading.CancellationToken cancellationToken; linkedCts.CancelAfter(timeout); cancellationToken = linkedCts.Token; await BlockUnsupportedAsync(deviceUUID, cancellationToken); try { var rnd = new Random(); 
                // Random.Next excludes its upper bound, so the code is a five-digit number from
                // 10000 to 99998. The wrapper's result is not used further.
                var locatorCode = rnd.Next(10000, 99999); var op = await NetworkOperationWrapperNoLoggingThrowsAsync(deviceUUID, async (uuid) =>
                {
                    // Shown through the member that also keeps the code on the display.
                    return await LocatorMessageShowAsync(uuid, locatorCode, duration, cancellationToken);

                }, cancellationToken); await AquireNewScreenShotAsync(deviceUUID, RemoteServiceDefaults.AquireNewScreenShotTimeout, cancellationToken); } catch (Exception ex) { logger.LogDebug(ex, nameof(ShowEliteIdentityOverlayAsync)); } }

        /// <summary>
        /// Runs op and returns its result. The Online push sits inside the same try, so a failure
        /// there is handled like a failure of the operation itself: the device is marked Offline
        /// and the exception is rethrown.
        /// </summary>
        private async Task<T> NetworkOperationWrapperNoLoggingThrowsAsync<T>(string uuid, Func<string, Task<T>> op, CancellationToken cancelationToken)
        {
            try
            {
                var result = await op(uuid);
                // Status is pushed only after op completes, so a device is never reported Online
                // for a call that threw.
                await deviceAdvancedServiceV2.PushDeviceStatusAsync(uuid, Abstractions.DeviceV2.DeviceStatusV2.Online, cancelationToken);
                return result;
            }
            catch (Exception ex)
            {
                try
                {
                    // Uses CancellationToken.None so the Offline status is still recorded when the
                    // failure was the caller's cancellation or timeout.
                    await deviceAdvancedServiceV2.PushDeviceStatusAsync(uuid, Abstractions.DeviceV2.DeviceStatusV2.Offline, CancellationToken.None);
                }
                catch(Exception exx)
                {
                    logger.LogDebug(exx, nameof(NetworkOperationWrapperNoLoggingThrowsAsync));
                    // If the Offline push also fails, the push's exception is the one rethrown
                    // here, not the operation's.
                    throw;
                }
                // Rethrows the operation's original exception after a successful Offline push,
                // keeping its stack trace.
                throw;
            }
        }
        /// <summary>
        /// CallerMemberName fills memberName with the calling method's name, so a call from
        /// ClearEliteIdentityOverlayAsync produces "&lt;uuid&gt; &lt;version&gt; does not support
        /// ClearEliteIdentityOverlayAsync".
        /// </summary>
        private async Task BlockUnsupportedAsync(string deviceUUID, CancellationToken cancelationToken, [CallerMemberName] string memberName = "this operation")
        {
            var device = await deviceServiceV2.GetDeviceAsync(deviceUUID, cancelationToken);
            if (device.IsUnsupportedVersion)
            {
                throw new NotSupportedException($"{device.DeviceUUID} {device.ProductVersion} does not support {memberName}");
            }
        }
        /// <summary>
        /// Unlike ShowEliteIdentityOverlayAsync there is no catch here, so failures from the
        /// overlay call or the screenshot reach the caller. A code of 0 with TimeSpan.Zero is the
        /// clear request.
        /// </summary>
        public async System.Threading.Tasks.Task ClearEliteIdentityOverlayAsync(string deviceUUID, System.TimeSpan timeout, System.Threading.CancellationToken cancellationToken_outer) { using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken_outer); System.Threading.CancellationToken cancellationToken; linkedCts.CancelAfter(timeout); cancellationToken = linkedCts.Token; await BlockUnsupportedAsync(deviceUUID, cancellationToken); await NetworkOperationWrapperNoLoggingThrowsAsync(deviceUUID, async (uuid) =>
            {
                // A zero duration clears the overlay and the code kept on the display.
                return await LocatorMessageShowAsync(uuid, 0, TimeSpan.Zero, cancellationToken);
            }, cancellationToken); await AquireNewScreenShotAsync(deviceUUID, RemoteServiceDefaults.AquireNewScreenShotTimeout, cancellationToken); }
        /// <summary>
        /// Resolves connection info for the device and delegates to the overload below. The caller
        /// owns the returned context and must dispose it.
        /// </summary>
        private async Task<IContext> GetElitePITotalClientAsync(string uuid, CancellationToken cancelationToken)
        {
            var coninfo = await GetConnectionInfoV2(uuid, cancelationToken);
            var clientsocket = await this.GetElitePITotalClientAsync(coninfo, cancelationToken);
            return clientsocket;

        }
        private async Task<IContext> GetElitePITotalClientAsync(ConnectionInfo connectionInfo, CancellationToken cancelationToken)
        {
            var clientsocket = await this.elitePITotalClientFactory.CreateAsync(loggerFactory, serviceProvider, connectionInfo, cancelationToken);
            return clientsocket;
        }

/// <summary>
/// Steps run in order: find or create the collection, point the device at it, then mark the
/// collection read-only. Any failure is logged with a device link and swallowed, so the response
/// can report an empty designCollectionUUID when the lookup failed, or a UUID the device was not
/// yet linked to. The device update uses CancellationToken.None so the link is written even if the
/// timeout fires after the import.
/// </summary>
public async System.Threading.Tasks.Task<ZenroRo.Elite.TotalClient.Abstractions.RemoteServicesV2.ImportCollectionIfNeededResponse> ImportCollectionIfNeededAsync(string deviceUUID, System.Func<ZenroRo.Core.Tools.BackgroundProgress.BackgroundProgressDTOs, System.Threading.Tasks.Task> backgroundprogress, System.TimeSpan timeout, System.Threading.CancellationToken cancellationToken_outer) { using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken_outer); System.Threading.CancellationToken cancellationToken; System.String designCollectionUUID = String.Empty; try { linkedCts.CancelAfter(timeout); cancellationToken = linkedCts.Token; var existing = false; var backgroundProgressHelper = new BackgroundProgressHelper(backgroundprogress); var stopwatch = Stopwatch.StartNew(); try { var connectionTaskStep10 = new BackgroundTaskProgressDTO { Message = "Connecting...", Duration = stopwatch.Elapsed }; backgroundProgressHelper.UpsertTask(connectionTaskStep10); (bool existing, string designCollectionUUID) result = await ImportCollectionIfNeededFASTAsync(deviceUUID, backgroundprogress, cancellationToken); existing = result.existing; designCollectionUUID = result.designCollectionUUID; stopwatch.Restart(); var connectionTaskStep20 = new BackgroundTaskProgressDTO { Message = "Updating Device design", Duration = stopwatch.Elapsed }; backgroundProgressHelper.UpsertTask(connectionTaskStep20); var xxxxx = await deviceServiceV2.UpdateDeviceAsync(deviceUUID, x => x.DesignCollectionUUID = designCollectionUUID, cancellationToken: CancellationToken.None); stopwatch.Restart(); var connectionTaskStep30 = new BackgroundTaskProgressDTO { Message = "Archiving original design", Duration = stopwatch.Elapsed }; backgroundProgressHelper.UpsertTask(connectionTaskStep30); await designCollectionServiceV2.UpdateDesignCollectionAsync(designCollectionUUID, x => x.DesignCollectionReadonly = true, cancellationToken); stopwatch.Stop(); var connectionTaskStep40 = new BackgroundTaskProgressDTO { Message = "Import complete", Progress = 100, IsCompleted = true, Duration = stopwatch.Elapsed }; backgroundProgressHelper.UpsertTask(connectionTaskStep40); } catch (Exception ex) { logger.LogError(ex, "Failed to import design for device " + deepLinking.GenerateDeviceLink(deviceUUID)); } return new ImportCollectionIfNeededResponse(existing, designCollectionUUID); } finally { linkedCts?.Dispose(); } }
        /// <summary>
        /// Supplies a progress callback that does nothing, for callers that do not track progress.
        /// </summary>
        public async Task<ZenroRo.Elite.TotalClient.Abstractions.RemoteServicesV2.ImportCollectionIfNeededResponse> ImportCollectionIfNeededAsync(string deviceUUID, TimeSpan timeout, CancellationToken cancellationToken)
        {
            return await ImportCollectionIfNeededAsync(deviceUUID, x => Task.CompletedTask, timeout, cancellationToken);
        }


/// <summary>
/// Returns existing = true when a stored collection matches the device's design and false when a
/// new one was created. Only DesignHashNotSupportedException triggers the fallback; other
/// exceptions from the fast path propagate to the caller.
/// </summary>
private async Task<(bool existing, string designCollectionUUID)> ImportCollectionIfNeededFASTAsync(string deviceUUID, Func<BackgroundProgressDTOs, Task> backgroundprogress, CancellationToken cancellationToken)
{
    // This helper is separate from the caller's but posts to the same callback.
    var backgroundProgressHelper = new BackgroundProgressHelper(backgroundprogress); var stopwatch = Stopwatch.StartNew();
    try
    {
        var connectionTaskStep10 = new BackgroundTaskProgressDTO { Message = "Checking design hash", Duration = stopwatch.Elapsed }; backgroundProgressHelper.UpsertTask(connectionTaskStep10); 

        stopwatch.Restart();
        var connectionInfo = await GetConnectionInfoV2(deviceUUID, cancellationToken);
        // The context is disposed when this block ends, before any download begins.
        using (var context = await this.elitePITotalClientFactory.CreateAsync(loggerFactory, serviceProvider, connectionInfo, cancellationToken))
        {
            // The active slot and design name select which files the provider exposes for hashing.
            var ds = await context.CommandSet2.GetActiveSlotAndDesignNameAsync(cancellationToken);
            using (var fileprov = await context.CommandSet2.GetFileReadWriteProviderAsync(ds, cancellationToken))
            {
                var hash = await DesignHelpers.GetHashAsync(fileprov, cancellationToken);
                logger.LogDebug("Attempting Importing Design Library If Needed using Hashes (Fast)");
                var designfromdb = await designCollectionServiceV2.GetExistingDesignCollectionFromHashOrDefaultAsync(hash, cancellationToken);
                // A null result is not an error: control leaves the using blocks and continues to
                // the full download below.
                if (designfromdb != null)
                {
                    return (true, designfromdb.DesignCollectionUUID);
                }
            }
        }

    }
    catch (DesignHashNotSupportedException ex)
    {
        // Recorded at Debug level in the device log, then execution continues to the download
        // path.
        var msg = "Fallback to downloading complete design before Importing design If Needed";
        await deviceServiceV2.PushDeviceLogAsync(ex, msg, LogLevel.Debug, deviceUUID, msg, logger, cancellationToken);
    }
    
    // The elapsed time here covers the hash check, because the stopwatch was restarted just before
    // connecting.
    var connectionTaskStep40 = new BackgroundTaskProgressDTO { Message = "Downloading design", Duration = stopwatch.Elapsed }; backgroundProgressHelper.UpsertTask(connectionTaskStep40); stopwatch.Restart();

    // Uses its own default timeout but still honours the linked token passed in.
    var dataa = await DownloadCollectionAsync(deviceUUID, backgroundprogress, RemoteServiceDefaults.DownloadCollectionTimeout, cancellationToken);
    // The download stream is disposed when this block ends, on every return path below.
    using (dataa.Stream)
    {
        // The hash is taken from the archive's contents, so a downloaded design and a live device
        // with the same files should match.
        using (var tempprovider = ZipArchiveFileSystemProvider.Create(dataa.Stream, serviceProvider))
        {
            var hash = await DesignHelpers.GetHashAsync(tempprovider, cancellationToken);
            // Holding a lock keyed by the hash makes the lookup and the creation one step for each
            // design. Two concurrent imports of the same design therefore cannot both create a
            // collection.
            using (await keyedSemaphore.LockAsync(GetLockKeyForCreatingCreatingDesigns(hash), keyedSemaphoreTimeout, nameof(ImportCollectionIfNeededFASTAsync)))
            {
                var connectionTaskStep50 = new BackgroundTaskProgressDTO { Message = "Checking for design", Duration = stopwatch.Elapsed }; backgroundProgressHelper.UpsertTask(connectionTaskStep50);
                var designCollection = await designCollectionServiceV2.GetExistingDesignCollectionFromZipOrDefaultAsync(dataa.Stream, cancellationToken);
                if (designCollection != null)
                {
                    return (true, designCollection.DesignCollectionUUID);
                }
                // The zip lookup has read from the stream, so it is rewound before the same stream
                // is handed to creation.
                dataa.Stream.Position = 0;

                var bbbb = await designCollectionServiceV2.CreateDesignCollectionFromZipAsync(dataa.Stream, dataa.FileName, x =>
                {
               }, cancellationToken);
                // false tells the caller this collection was newly created rather than found.
                return (false, bbbb.DesignCollectionUUID);
            }
        }
    }
}

/// <summary>
/// Unsupported devices fail before the try and throw to the caller. Any other failure is logged,
/// written to the device log with CancellationToken.None, and returned as a failed result with zero
/// duration. On success the command's Success, Duration and Error are copied into the returned DTO.
/// </summary>
public async System.Threading.Tasks.Task<ZenroRo.Elite.TotalClient.Abstractions.RemoteServicesV2.IRemoteOperationResultV2> RestartSoftwareAsync(string deviceUUID, System.TimeSpan timeout, System.Threading.CancellationToken cancellationToken_outer) { using (var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken_outer)) { System.Threading.CancellationToken cancellationToken; linkedCts.CancelAfter(timeout); cancellationToken = linkedCts.Token; await BlockUnsupportedAsync(deviceUUID, cancellationToken); try { var temp = await NetworkOperationWrapperNoLoggingThrowsAsync(deviceUUID, async (uuid) =>
                {
                    // The context is disposed as soon as the restart command returns.
                    using (var context = await GetElitePITotalClientAsync(uuid, cancellationToken))
                    {
                        // Sleeping is pushed before the restart is sent. Once the lambda returns,
                        // the wrapper pushes Online, so a successful call ends with the device
                        // marked Online.
                        await deviceAdvancedServiceV2.PushDeviceStatusAsync(uuid, Abstractions.DeviceV2.DeviceStatusV2.Sleeping, cancellationToken);
                        return await context.CommandSet1.RestartDisplaySoftwareAsync(null, cancellationToken);
                    }
                }, cancellationToken); await deviceServiceV2.PushDeviceLogAsync(null, "Software Restart successful", LogLevel.Information, deviceUUID, "Software Restart successfully initiated", logger, cancellationToken); return new RemoteOperationResultDTOV2(temp.Success, temp.Duration, temp.Error); } catch (Exception ex) { LoggerExtensions.LogError(logger, ex, "Failed to restart software for device " + deepLinking.GenerateDeviceLink(deviceUUID), Array.Empty<object>()); await deviceServiceV2.PushDeviceLogAsync(ex, "Software Restart failed", LogLevel.Error, deviceUUID, "Software Restart successfully initiated", null, CancellationToken.None); return new RemoteOperationResultDTOV2(false, TimeSpan.Zero, new ErrorDTO(ex)); } } }

/// <summary>
/// No linked timeout is created here; the unsupported check uses the caller's token, and the
/// timeout is passed on to the publishing method with null for its third argument.
/// </summary>
public async System.Threading.Tasks.Task PublishDesignCollectionToDevicesAsync(string deviceUUID, string designCollectionUUID, System.TimeSpan timeout, System.Threading.CancellationToken cancellationToken) { await BlockUnsupportedAsync(deviceUUID, cancellationToken); await this.PublishDesignCollectionToDevicesAsync2(deviceUUID, designCollectionUUID, null, timeout, cancellationToken); }

/// <summary>
/// Reads current parameters from the device and stores the filename, version, resolution and
/// executable path. The time zone is updated separately, so its failure only logs a warning. Any
/// failure before that point is logged as an error and rethrown.
/// </summary>
public async System.Threading.Tasks.Task RefreshDeviceDetailsAsync(string deviceUUID, System.TimeSpan timeout, System.Threading.CancellationToken cancellationToken_outer) { using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken_outer); System.Threading.CancellationToken cancellationToken; linkedCts.CancelAfter(timeout); cancellationToken = linkedCts.Token; try { try { var result = await NetworkOperationWrapperNoLoggingThrowsAsync(deviceUUID, async (uuid) =>
                {
                    var context = await GetElitePITotalClientAsync(uuid, cancellationToken);
                    try
                    {
                        return await context.CommandSet1.GetCurrentParamsAsync(cancellationToken);
                    }
                    finally
                    {
                        // Disposed in finally so the connection is released even when reading the
                        // parameters fails.
                        context?.Dispose();
                    }
                }, cancellationToken); var newVersion = result.GetVersionOfDefault().ToString(); var before = await deviceServiceV2.GetDeviceAsync(deviceUUID, cancellationToken); await deviceServiceV2.UpdateDeviceAsync(deviceUUID, x =>
                {
                    x.ParamConfigFilename = result.ParamConfigFilename;
                    x.ProductVersion = newVersion;
                    // Builds the stored resolution from the two items of the pair returned by
                    // GetResolutionOrDefault.
                    x.Resolution = Abstractions.CommonV2.ResolutionFactory.Create(result.GetResolutionOrDefault().Item1, result.GetResolutionOrDefault().Item2);
                    x.ExecutablePath = result.ExecutablePath;
                }, cancellationToken); try { var timeZoneResponse = await GetTimeZoneAsync(deviceUUID, RemoteServiceDefaults.GetTimeZoneTimeout, cancellationToken); ArgumentNullException.ThrowIfNull(timeZoneResponse, nameof(timeZoneResponse)); await deviceServiceV2.UpdateDeviceAsync(deviceUUID, x =>
                    {
                        x.TimeZoneID = timeZoneResponse.Id;
                    }, cancellationToken); } catch (Exception ex) { logger.LogWarning(ex, deviceUUID + " does not support GetTimeZone"); } } catch (Exception ex) { logger.LogError(ex, "Error refreshing details for " + deviceUUID); throw; } } finally { linkedCts?.Dispose(); } }

/// <summary>
/// Passes null for the pre-validated executable name, so the core method gets no name for it.
/// </summary>
public Task<RemoteOperationResultDTOV2> UpdateDeviceSoftwareFromStreamAsync(string deviceUUID, Stream stream, Func<BackgroundProgressDTOs, Task> backgroundprogress, TimeSpan timeout, CancellationToken cancellationToken_outer) { return this.UpdateDeviceSoftwareFromStreamCoreAsync(deviceUUID, stream, backgroundprogress, null, timeout, cancellationToken_outer); }

/// <summary>
/// Forwards the given pre-validated executable name unchanged to the same core method.
/// </summary>
public Task<RemoteOperationResultDTOV2> UpdateDeviceSoftwareFromStreamAsync(string deviceUUID, Stream stream, Func<BackgroundProgressDTOs, Task> backgroundprogress, string preValidatedExeName, TimeSpan timeout, CancellationToken cancellationToken_outer) { return this.UpdateDeviceSoftwareFromStreamCoreAsync(deviceUUID, stream, backgroundprogress, preValidatedExeName, timeout, cancellationToken_outer); }
    }
}
