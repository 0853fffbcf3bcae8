/*
 * Shows a locator code on a remote device and captures new screenshots from devices. The locator
 * path first stores or clears the device's LocatorCode through deviceServiceV2, then sends the
 * formatted code to the device through a client context. The screenshot path layers cancellation
 * tokens (caller, timeout, and a five-minute command cap) and calls BlockUnsupportedAsync. It then
 * runs a local function through NetworkOperationWrapperNoLoggingThrowsAsync that fetches the
 * image, decodes it and stores it. Afterwards it logs the result and publishes change events. Both
 * methods rethrow any exception to the caller.
 */
using System.Diagnostics;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using System.Threading;
using ZenroRo.Core.Tools.Abstractions.IO;
using ZenroRo.Core.Tools.BackgroundProgress;
using ZenroRo.Elite.Concrete;
using ZenroRo.Elite.TotalClient.Abstractions;
using ZenroRo.Elite.TotalClient.Abstractions.CommonV2;
using ZenroRo.Elite.TotalClient.Abstractions.DeviceV2;
using ZenroRo.Elite.TotalClient.Abstractions.RemoteServicesV2;
using ZenroRo.ElitePI.DesignerV2;
using ZenroRo.ElitePI.DesignerV2.StorageProviders.Compressed;
using ZenroRo.Network;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Polly;
using MoreLinq;

using DeviceDTO_Task = System.Threading.Tasks.Task<ZenroRo.Elite.TotalClient.Abstractions.DeviceV2.DeviceDTOV2>;
using System;
using Microsoft.AspNetCore.WebUtilities;

namespace ZenroRo.Elite.TotalClient.RemoveServiceV2
{
    public partial class RemoteServiceV2 :
        ZenroRo.Elite.TotalClient.Abstractions.RemoteServicesV2.IRemoteServiceV2
    {
        /// <summary>
        /// blocks
        /// </summary>
        /// <param name="uuid">device uuid</param>
        /// <param name="locatorCode">00-000 number</param>
        public async Task<bool> LocatorMessageShowAsync(
                string uuid,
                int locatorCode,
                TimeSpan duration,
                CancellationToken cancellationToken
            )
        {
            try
            {
                ConnectionInfo cnInfo = await this.GetConnectionInfoV2(uuid, cancellationToken);
                using (IContext context = await this.GetElitePITotalClientAsync(uuid, cancellationToken))
                {
                    DeviceDTOV2 device = await deviceServiceV2.GetDeviceAsync(uuid, cancellationToken);

                    List<string> logMessage = new List<string>();

                    // A zero duration clears the stored LocatorCode, and any other duration stores
                    // locatorCode. In both cases the message is still sent to the device below.
                    if (duration == TimeSpan.Zero)
                    {
                        DeviceDTOV2 updatedOldARpcDevice = await deviceServiceV2.UpdateDeviceAsync
                        (
                            DeviceUUID: uuid,
                            updateaction: x => { x.LocatorCode = null; },
                            cancellationToken: cancellationToken
                        );

                    }
                    else
                    {
                        DeviceDTOV2 updatedOldARpcDevice = await deviceServiceV2.UpdateDeviceAsync
                        (
                            DeviceUUID: uuid,
                            updateaction: x => { x.LocatorCode = locatorCode; },
                            cancellationToken: cancellationToken
                        );

                    }
                    // The custom format groups digits from the right and does not pad leading
                    // zeros. For example, 12345 becomes "12-345" and 1234 becomes "1-234".
                    string locatorCodeDisplayString = locatorCode.ToString("##-###");

                    // The device receives a single line prefixed with "CE ", for example "CE
                    // 12-345", shown for the given duration.
                    await context.CommandSet1.LocatorMessageShowAsync(["CE " + locatorCodeDisplayString], Duration: duration, cancellationToken: cancellationToken);

                    return true;
                }


            }
            catch (System.Exception ex)
            {
                // The bare throw rethrows the exception with its original stack, so the method
                // returns true only when every step succeeded.
                throw;
            }
        }


        public async Task<AquireScreenShotResponseDTO> AquireNewScreenShotAsync(string deviceUUID,TimeSpan timeout,CancellationToken cancellationToken)
        {
            // Linking to the caller's token means that either the caller's cancellation or the
            // elapsed timeout cancels all work below.
            using (CancellationTokenSource timeoutCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken) )
            {
                timeoutCancellationTokenSource.CancelAfter(timeout);
                CancellationToken deviceOperationCanmcellationToken= timeoutCancellationTokenSource.Token;
                // The support check runs under the timeout token, so it counts against the same
                // time budget, and it sits outside the try, so its failures are not logged by the
                // catch below.
                await BlockUnsupportedAsync(deviceUUID, deviceOperationCanmcellationToken,nameof(AquireNewScreenShotAsync));

                try
                {
                    // The local function captures this variable, and it is assigned only just
                    // before the function is passed to the wrapper. The function must therefore
                    // not be invoked before that assignment.
                    CancellationToken CmdCancelationToken;

                    async Task<PushDeviceScreenShotResponseDTOV2> PushDeviceScreenShot(string uuid)
                    {
                        using (IContext context = await GetElitePITotalClientAsync(uuid, CmdCancelationToken))
                        {
                            var response = await context.CommandSet1.GetScreenShotAsync(new() { FullScreen = true}, CmdCancelationToken);
                             
                            // A failed response or a missing payload writes a Warning entry to the
                            // device log with the remote error details and then throws
                            // TotalClientException.
                            if (!(response.Success) || response.Payload == null)
                            {
                                var message= $"Screenshots Failed, Remote Error (Exception:{response.Error?.Exception}, Message:{response.Error?.Message}, Code:{response.Error?.Code}";
                                await deviceServiceV2.PushDeviceLogAsync(exception:null, LogMessage:message, logLevel: LogLevel.Warning, DeviceUUID:deviceUUID, notes:"Failed to get Screenshots", logger,CmdCancelationToken);

                                throw new TotalClientException(message);
                            }
                            ArgumentNullException.ThrowIfNull(response.Payload);
                            ArgumentNullException.ThrowIfNull(response.Payload.SourceBase64);
                            
                            // Convert.FromBase64String throws FormatException if the payload text
                            // is not valid base64.
                            var bytes = Convert.FromBase64String(response.Payload.SourceBase64);

                            var newScreenshot = await deviceAdvancedServiceV2.PushDeviceScreenShot(uuid,response.Payload.ContentType,bytes, CmdCancelationToken);

                            return newScreenshot;
                        }
                    }

                    // The five-minute cap applies alongside the outer timeout. The command token
                    // is cancelled by whichever comes first: caller cancellation, the timeout, or
                    // five minutes.
                    using (CancellationTokenSource commandCancelationTokenSource = new CancellationTokenSource(TimeSpan.FromMinutes(5)))
                    {
                        using (var linkedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(deviceOperationCanmcellationToken, commandCancelationTokenSource.Token))
                        {
                            CmdCancelationToken = linkedTokenSource.Token;
                            // The wrapper is given the device UUID and the local function, and the
                            // returned stored screenshot supplies every field copied into the
                            // response below.
                            var newScreenshot = await NetworkOperationWrapperNoLoggingThrowsAsync(deviceUUID,PushDeviceScreenShot,CmdCancelationToken);

                            var dTO = new AquireScreenShotResponseDTO()
                            {
                                Resolution = newScreenshot.Resolution,
                                ContentType = newScreenshot.ContentType,
                                DesignCollectionUUID = newScreenshot.DesignCollectionUUID,
                                DeviceUUID = newScreenshot.DeviceUUID,
                                DeviceScreenShotUUID = newScreenshot.DeviceScreenShotUUID,
                                ETag = newScreenshot.ETag,
                                Hash = newScreenshot.Hash,
                                Length = newScreenshot.Length
                            };

                            // The log entry uses the outer device-operation token, not the command
                            // token, so it is bounded by the timeout but not by the five-minute
                            // cap.
                            await deviceServiceV2.PushDeviceLogAsync(exception:null,LogMessage:"📷 New Screenshot Acquired",LogLevel.Debug,DeviceUUID: deviceUUID, notes: "📷 New Screenshot Acquired",logger,deviceOperationCanmcellationToken);
                            // Listeners are told the device changed only after the screenshot is
                            // stored and logged.
                            deviceEventPublisherServiceV2.OnDisplayDeviceChanged(deviceUUID, CrudOperations.Update);
                            if (dTO.DesignCollectionUUID != null)
                            {
                                // A design-collection Create event is published only when the
                                // stored screenshot is linked to a collection.
                                designCollectionEventPublisherServiceV2.OnDesignCollectionChanged(dTO.DesignCollectionUUID,CrudOperations.Create);
                            }
                            
                            return dTO;
                        }
                    }

                    
                }
                catch (Exception ex)
                {
                    // The error is logged with the device UUID and then rethrown unchanged, so
                    // callers still see the original exception.
                    logger.LogError(ex,$"Error acquiring screenshot for device {deviceUUID}");

                    throw;
                }
            }
            
        }

    }
}
