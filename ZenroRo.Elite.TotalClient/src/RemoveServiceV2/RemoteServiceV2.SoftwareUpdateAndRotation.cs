/*
 * Sends a software patch stream to a remote device and sets screen orientation by sending an
 * embedded patch resource through the same update path. The core update method links the caller's
 * token to a timeout, then pings the device, checks that it is online, opens a client context,
 * marks the device as upgrading and streams the patch. Progress goes through a
 * BackgroundProgressHelper whose steps are reserved before the tasks that fill them are upserted.
 * When the update succeeds, device details and a screenshot are refreshed afterwards. Failures are
 * logged and returned as an unsuccessful RemoteOperationResultDTOV2 rather than thrown.
 */
using System;
using System.IO;
using ZenroRo.Core.Tools.BackgroundProgress;
using ZenroRo.Elite.TotalClient.Manager;
using ZenroRo.NetworkDiscovery.Abstractions;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Reflection;
using ZenroRo.Elite.TotalClient.Abstractions.DeviceV2;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2;
using ZenroRo.Elite.TotalClient.Abstractions.GroupsV2;
using ZenroRo.Elite.TotalClient.Abstractions.NotificationV2;
using ZenroRo.Elite.TotalClient.Abstractions.RemoteServicesV2;
using ZenroRo.NetworkDiscovery.Concrete;
using ZenroRo.Video;
using Microsoft.EntityFrameworkCore;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using MoreLinq.Extensions;
using System.Threading.Tasks.Sources;
using ZenroRo.Core.Tools;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using ZenroRo.Elite.TotalClient.Abstractions.CommonV2;
using System.Numerics;
using ArgumentException = System.ArgumentException;
using ZenroRo.Core.Tools.Resources;
using ZenroRo.ElitePI.DesignerV2.Abstractions;

namespace ZenroRo.Elite.TotalClient.RemoveServiceV2
{
    public partial class RemoteServiceV2 : IRemoteServiceV2
    {
        private async Task<RemoteOperationResultDTOV2> UpdateDeviceSoftwareFromStreamCoreAsync(string deviceUUID,
            Stream stream,
            Func<BackgroundProgressDTOs, Task> backgroundprogress,
            string preValidatedExeName,
            TimeSpan timeout,
            CancellationToken cancellationToken_outer)
        {
            using CancellationTokenSource linkedCts =
                CancellationTokenSource.CreateLinkedTokenSource(cancellationToken_outer);
            // The derived token cancels when either the caller cancels or the timeout elapses,
            // whichever comes first; every later call in this method uses it.
            linkedCts.CancelAfter(timeout);
            var cancellationToken = linkedCts.Token;

            var backgroundProgressHelper = new BackgroundProgressHelper(backgroundprogress);

            // Two steps are reserved up front, one for the connection task and one for the status
            // task that are upserted inside the lambda below.
            await backgroundProgressHelper.ReserveStepsAsync(2)
                .ConfigureAwait(false);
            
            var stopwatch = new Stopwatch();
            stopwatch.Start();
            try
            {
                var connectionTaskStep10 = new BackgroundTaskProgressDTO()
                {
                    Message = $"Connecting..."
                };
                backgroundProgressHelper.UpsertTask(connectionTaskStep10);
                
                IUpdateSoftwareDeviceResponse temp;
                try
                {
                    
                    // The lambda's result becomes the update response. A NotSupportedException
                    // that escapes the wrapper goes to the catch directly below; any other
                    // exception goes to the outer catch.
                    temp =
                        await NetworkOperationWrapperNoLoggingThrowsAsync(deviceUUID,
                            async uuid =>
                            {
                                 // The device is pinged with its own short timeout before its
                                 // status is read, so a device that is not reachable is found
                                 // before the client context is opened.
                                 await PingDeviceAsync(deviceUUID,
                                    RemoteServiceDefaults.PingDeviceTimeout,
                                    cancellationToken: cancellationToken);
                            
                                var d = await deviceServiceV2.GetDeviceAsync(deviceUUID, cancellationToken);
                            
                                // Any status other than Online aborts the update with a plain
                                // exception, so the device is never marked as upgrading.
                                if (d.DeviceStatus !=  DeviceStatusV2.Online)
                                {
                                    throw new System.Exception($"Device {deviceUUID} not online");
                                }

                                // The client context is disposed when the lambda returns, after
                                // the stream has been sent.
                                using var context = await
                                    this.GetElitePITotalClientAsync(uuid, cancellationToken);
                                
                                // The with expression makes a changed copy; the local is
                                // reassigned so later upserts carry the latest state.
                                connectionTaskStep10 = connectionTaskStep10 with
                                {
                                    IsCompleted = true,
                                    Progress = 100
                                };
                                backgroundProgressHelper.UpsertTask(connectionTaskStep10);
                                
                                // Restarting here makes the status step's Duration cover only the
                                // status push, not the ping and connect time.
                                stopwatch.Restart();
                                var statusTaskStep20 =
                                    new BackgroundTaskProgressDTO() {Message = "Updating status"};
                                backgroundProgressHelper.UpsertTask(statusTaskStep20);
                                await deviceAdvancedServiceV2.PushDeviceStatusAsync(uuid,
                                    DeviceStatusV2.UpgradingSoftware, cancellationToken: cancellationToken);
                                statusTaskStep20 = statusTaskStep20 with
                                {
                                    Duration = stopwatch.Elapsed,
                                    IsCompleted = true,
                                    Progress = 100
                                };
                                backgroundProgressHelper.UpsertTask(statusTaskStep20);

                                // An empty or null exe name picks the overload without a name. For
                                // example, "" and null both take the first branch, and any other
                                // value takes the second.
                                var x = string.IsNullOrEmpty(preValidatedExeName)
                                    ? await context.CommandSet1.UpdateSoftwareDeviceAsync(stream,
                                        backgroundProgressHelper, cancellationToken)
                                    : await context.CommandSet1.UpdateSoftwareDeviceAsync(stream,
                                        backgroundProgressHelper, preValidatedExeName, cancellationToken);
                                return x;
                            }, cancelationToken: cancellationToken);
                }
                catch (NotSupportedException ex)
                {
                    // An unsupported patch is logged, reported to the user as an outdated patch,
                    // and returned as a failure with zero duration.
                    this.logger.LogError(ex,
                        $"Failed to update software for device {this.deepLinking.GenerateDeviceLink(deviceUUID)}. Selected patch is unsupported");
                    await this.notifications.PushNotificationAsync("Selected patch file is outdated. Please contact Halvern Support",
                        MessageTypes.Error, cancellationToken);
                    return new RemoteOperationResultDTOV2(false, TimeSpan.Zero,
                        new ErrorDTO(ex));
                }

                // The post-update steps run only on success; a failed response skips straight to
                // the return with its own duration and error.
                if (temp.Success)
                {
                    await deviceServiceV2.PushDeviceLogAsync(null, "Software update successful",
                        LogLevel.Information,
                        deviceUUID, $"Software update successfully initiated", logger, cancellationToken);
                    stopwatch.Restart();

                    // One more step is reserved here because the screenshot task is added only
                    // when the update succeeded.
                    await backgroundProgressHelper.ReserveStepsAsync(1)
                        .ConfigureAwait(false);

                    var aquireNewScreenShotAsyncStep20 = new BackgroundTaskProgressDTO()
                        {Message = $"Getting Screen Shot..."};
                    backgroundProgressHelper.UpsertTask(aquireNewScreenShotAsyncStep20);

                    // Details are refreshed before the screenshot. Each call has its own default
                    // timeout but also gets the linked token, so the overall timeout still bounds
                    // both.
                    await this.RefreshDeviceDetailsAsync(deviceUUID,
                        timeout: RemoteServiceDefaults.RefreshDeviceDetailsTimeout,
                        cancellationToken);
                    
                    await this.AquireNewScreenShotAsync(deviceUUID,
                        timeout: RemoteServiceDefaults.AquireNewScreenShotTimeout,
                        cancellationToken);
                    aquireNewScreenShotAsyncStep20 = aquireNewScreenShotAsyncStep20 with
                    {
                        Duration = stopwatch.Elapsed,
                        IsCompleted = true,
                        Progress = 100,
                        Message = "Screen Shot Finished"
                    };
                    
                    backgroundProgressHelper.UpsertTask(aquireNewScreenShotAsyncStep20);

                }

                // Success, duration and error come straight from the device response, not from the
                // local stopwatch.
                return new RemoteOperationResultDTOV2(temp.Success, temp.Duration, temp.Error);
            }
            catch (Exception ex)
            {
                // Handles every other failure, including the offline check above and, when a call
                // observes the token, cancellation after the timeout.
                logger.LogError(ex,
                    $"Failed to update software for device {this.deepLinking.GenerateDeviceLink(deviceUUID)}");
                await deviceServiceV2.PushDeviceLogAsync(ex, "Software update failed", LogLevel.Error,
                    deviceUUID, $"Software update successfully initiated", cancellationToken: cancellationToken);
                return new RemoteOperationResultDTOV2(false, TimeSpan.Zero,
                    new ErrorDTO(ex));
            }
        }

        /// <summary>
        /// Sends the orientation patch that matches the requested rotation as a software update,
        /// then refreshes device details and the screenshot. The outer catch covers picking and
        /// loading the patch; the inner catch covers applying it.
        /// </summary>
        public async Task<RemoteOperationResultDTOV2> SetDeviceRotation(string deviceUUID,
            Orientations targetRotation, Func<BackgroundProgressDTOs, Task> backgroundprogress,
            TimeSpan timeout, CancellationToken cancellationToken_outer)
        {
            using CancellationTokenSource linkedCts =
                CancellationTokenSource.CreateLinkedTokenSource(cancellationToken_outer);
            linkedCts.CancelAfter(timeout);
            var cancellationToken = linkedCts.Token;
            
            var backgroundProgressHelper = new BackgroundProgressHelper(backgroundprogress);

            var connectionTaskStep10 = new BackgroundTaskProgressDTO()
            {
                Message = $"Configuring orientation..."
            };
            backgroundProgressHelper.UpsertTask(connectionTaskStep10);
            try
            {
                // Flipped uses the same patch as Landscape. Any other value throws, and the outer
                // catch reports it as a failure to retrieve the patch.
                string resourceNameSuffix = targetRotation switch
                {
                    Orientations.Portrait => PortraitPatchName,
                    Orientations.Landscape => LandscapePatchName,
                    Orientations.Flipped => LandscapePatchName,
                    _ => throw new System.ApplicationException("Unknown rotation")
                };

                var assembly = Assembly.GetExecutingAssembly();
                // The resource is found by name suffix in this assembly. The stream stays open
                // until the method returns, so it outlives the update call that reads it.
                using var stream = assembly.GetEmbeddedResourceByNameEndsWith(resourceNameSuffix);
                try
                {
                    // The step shows 50 here because picking and loading the patch is the first
                    // half of this task.
                    connectionTaskStep10 = connectionTaskStep10 with
                    {
                        Message = "Applying orientation...",
                        Progress = 50
                    };
                    backgroundProgressHelper.UpsertTask(connectionTaskStep10);

                    // The update gets the raw progress callback, not this helper, and its own
                    // default timeout. The linked token still cancels it when this method's
                    // timeout elapses.
                    var temp = await UpdateDeviceSoftwareFromStreamAsync(deviceUUID, stream, backgroundprogress,
                        RemoteServiceDefaults.UpdateDeviceSoftwareFromStreamTimeout, cancellationToken);

                    connectionTaskStep10 = connectionTaskStep10 with
                    {
                        Message = $"Orientation Applied",
                        Progress = 100,
                        IsCompleted = true
                    };
                    
                    backgroundProgressHelper.UpsertTask(connectionTaskStep10);

                    // The refresh and screenshot run whether or not the update reported success.
                    await this.RefreshDeviceDetailsAsync(deviceUUID,
                        timeout: RemoteServiceDefaults.RefreshDeviceDetailsTimeout,
                        cancellationToken);
                    await this.AquireNewScreenShotAsync(deviceUUID,
                        timeout: RemoteServiceDefaults.AquireNewScreenShotTimeout,
                        cancellationToken);

                    // The update's success and duration are passed through unchanged.
                    return new RemoteOperationResultDTOV2(temp.Success, temp.Duration, temp.Exception);
                }
                catch (Exception ex)
                {
                    logger.LogError(ex,
                        $"Failed to rotate display for device {this.deepLinking.GenerateDeviceLink(deviceUUID)}");
                    // CancellationToken.None lets this log entry be written even after the linked
                    // token has been cancelled by the timeout.
                    await deviceServiceV2.PushDeviceLogAsync(ex, "Screen Rotation Failed", LogLevel.Error,
                        deviceUUID, $"Successfully retrieved orientation patch, failed to apply.",
                        cancellationToken: CancellationToken.None);
                    return new RemoteOperationResultDTOV2(false, TimeSpan.Zero,
                        new ErrorDTO(ex));
                }
            }
            catch (Exception ex)
            {
                // Reached when the rotation is not recognized or the embedded patch cannot be
                // loaded, before any update is attempted.
                logger.LogError(ex,
                    $"Failed to rotate display for device {this.deepLinking.GenerateDeviceLink(deviceUUID)}");
                await deviceServiceV2.PushDeviceLogAsync(ex, "Screen Rotation Failed", LogLevel.Error,
                    deviceUUID, $"Failed to retrieve orientation patch", cancellationToken: CancellationToken.None);
                return new RemoteOperationResultDTOV2(false, TimeSpan.Zero,
                    new ErrorDTO(ex));
            }
        }
    }
}
