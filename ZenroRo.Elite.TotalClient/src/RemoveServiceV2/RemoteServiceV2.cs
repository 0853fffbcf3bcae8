/*
 * Runs remote operations against devices: it sends stock, weather and news lines over SSH, sets
 * the device clock to UTC or to the device's own time zone, restarts the hardware, pings, sets the
 * time zone, and forwards collection upload and download to other members. Most public methods
 * link the caller's token with a timeout, await BlockUnsupportedAsync, then run the device command
 * inside NetworkOperationWrapperNoLoggingThrowsAsync, which passes the device UUID to a lambda
 * that opens a client context. Device address and port come from the device record held by
 * deviceServiceV2, which also receives the log entries written after sends and restarts. All
 * collaborating services are resolved once, in the constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;

using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using ZenroRo.Core.Tools;
using ZenroRo.Core.Tools.BackgroundProgress;
using ZenroRo.Core.Tools.Collections;
using ZenroRo.ElitePI.DesignerV2;
using ZenroRo.ElitePI.DesignerV2.StorageProviders;
using ZenroRo.Network;
using ZenroRo.Network.SSHHelper;
using ZenroRo.NetworkDiscovery.Abstractions;

using ZenroRo.Elite.TotalClient;
using ZenroRo.Elite.TotalClient.Abstractions;
using ZenroRo.Elite.TotalClient.Abstractions.CommonV2;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2;
using ZenroRo.Elite.TotalClient.Abstractions.DeviceV2;
using ZenroRo.Elite.TotalClient.Abstractions.NotificationV2;
using ZenroRo.Elite.TotalClient.Abstractions.RemoteServicesV2;
using ZenroRo.Elite.TotalClient.Manager;
using ZenroRo.Network.SSHHelper.ZenroRo.Network.SSHHelper.Elite2;
using ZenroRo.Elite.TotalClient.Abstractions.ElitePlus.LiveData;

namespace ZenroRo.Elite.TotalClient.RemoveServiceV2
{
    public partial class RemoteServiceV2 : IRemoteServiceV2
    {
        /// <summary>
        /// Source of the device record (its ENet address and port) and the sink for device log
        /// entries.
        /// </summary>
        private readonly IDeviceServiceV2 deviceServiceV2;
        private readonly INotificationServiceV2 notifications;

        private readonly IDesignCollectionEventPublisherServiceV2 designCollectionEventPublisherServiceV2;

        /// <summary>
        /// Kept alongside the typed logger that is created from it below.
        /// </summary>
        private readonly ILoggerFactory loggerFactory;
        private readonly ILogger<RemoteServiceV2> logger;
        private readonly IServiceProvider serviceProvider;

        private readonly ElitePITotalClientFactory elitePITotalClientFactory;
        /// <summary>
        /// Used to mark a device as Restarting before a hardware restart is issued.
        /// </summary>
        private readonly IDeviceAdvancedServiceV2 deviceAdvancedServiceV2;
        private readonly IDeviceEventPublisherServiceV2 deviceEventPublisherServiceV2;
        private readonly IDesignCollectionServiceV2 designCollectionServiceV2;
        private readonly IDesignCollectionAdvancedServiceV2 designCollectionAdvancedServiceV2;
        private readonly IDeepLinkingServiceV2 deepLinking;

        /// <summary>
        /// Opens the SSH session used by the live-data sends, addressed by the device's ENet
        /// address and port.
        /// </summary>
        private readonly ISSHClientContextFactory SSHClientContextFactory;

        /// <summary>
        /// Keyed lock stored as given; the helpers below supply its key format and 60-second wait.
        /// </summary>
        private readonly IKeyedSemaphore keyedSemaphore;

        private const int MAX_TIME_DIFT_ALLOWED_SECONDS = 30;
        private const string LandscapePatchName = "setQ7vidLandscape-0withreboot.eep";
        private const string PortraitPatchName = "setQ7vidPortrait-90withreboot.eep";

        // Constructor
        public RemoteServiceV2(ILoggerFactory loggerFactory, IServiceProvider serviceProvider,
            ElitePITotalClientFactory elitePITotalClientFactory,
            IKeyedSemaphore keyedSemaphore)
        {
            // Only these three arguments are null-checked; every other dependency is resolved from
            // serviceProvider.
            this.loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));
            // Creating the logger from the factory gives it the RemoteServiceV2 category.
            this.logger = loggerFactory.CreateLogger<RemoteServiceV2>();
            this.serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
            this.elitePITotalClientFactory = elitePITotalClientFactory ?? throw new ArgumentNullException(nameof(elitePITotalClientFactory));

            // GetRequiredService throws if a service is not registered, so a missing dependency
            // fails construction rather than a later call.
            this.deviceServiceV2 = serviceProvider.GetRequiredService<IDeviceServiceV2>();
            this.notifications = serviceProvider.GetRequiredService<Abstractions.NotificationV2.INotificationServiceV2>();

            this.deviceAdvancedServiceV2 = serviceProvider.GetRequiredService<IDeviceAdvancedServiceV2>();
            this.deviceEventPublisherServiceV2 = serviceProvider.GetRequiredService<IDeviceEventPublisherServiceV2>();
            this.designCollectionServiceV2 = serviceProvider.GetRequiredService<IDesignCollectionServiceV2>();
            this.designCollectionAdvancedServiceV2 = serviceProvider.GetRequiredService<IDesignCollectionAdvancedServiceV2>();
            this.deepLinking = serviceProvider.GetRequiredService<IDeepLinkingServiceV2>();
            this.designCollectionEventPublisherServiceV2 = serviceProvider.GetRequiredService<IDesignCollectionEventPublisherServiceV2>();

            this.SSHClientContextFactory = serviceProvider.GetRequiredService<ISSHClientContextFactory>();
            // Stored without a null check, unlike the other constructor arguments.
            this.keyedSemaphore = keyedSemaphore;

        }

        #region Helpers

        /// <summary>
        /// Builds one lock key per design hash; for example hash "ab12" gives "remoteservice:
        /// design-ab12", so identical hashes map to the same key.
        /// </summary>
        private string GetLockKeyForCreatingCreatingDesigns(string hash) => $"remoteservice: design-{hash}";
        /// <summary>
        /// Expression-bodied property, so each read returns a new 60-second TimeSpan.
        /// </summary>
        private TimeSpan keyedSemaphoreTimeout => TimeSpan.FromSeconds(60);

        /// <summary>
        /// Turns news items into readable log text, four lines per item ending with a "-----"
        /// separator; an empty NewsItems list yields an empty string. SendNewsDataAsync uses it for
        /// the log detail.
        /// </summary>
        public static string FormatNewsData(ZenroRo.Elite.TotalClient.Abstractions.ElitePlus.LiveData.LiveDataNewsResponseDTO response)
        {
            StringBuilder stringBuilder = new StringBuilder();

            foreach (LiveDataNewsResponseItemDTO item in response.NewsItems)
            {
                stringBuilder.AppendLine($"Head: {item.Heading}");
                stringBuilder.AppendLine($"Story: {item.Story}");
                stringBuilder.AppendLine($"PubDate: {item.Published}");
                stringBuilder.AppendLine("-----");
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Renders each Data pair as "key:value" joined by "\n" with no trailing newline; for
        /// example pairs Temp=21 and Wind=5 give "Temp:21\nWind:5", and empty Data gives an empty
        /// string.
        /// </summary>
        private string FormatStockData(ZenroRo.Elite.TotalClient.Abstractions.ElitePlus.LiveData.LiveDataResponseDTO response) =>
            string.Join("\n", ((IEnumerable<KeyValuePair<string, string>>)response.Data).Select<System.Collections.Generic.KeyValuePair<string, string>, string>((Func<System.Collections.Generic.KeyValuePair<string, string>, string>)(x => x.Key + ":" + x.Value)));

        /// <summary>
        /// Same rendering as FormatStockData, kept separate for the weather log.
        /// </summary>
        private string FormatWeatherData(ZenroRo.Elite.TotalClient.Abstractions.ElitePlus.LiveData.LiveDataResponseDTO response) => string.Join("\n", ((IEnumerable<KeyValuePair<string, string>>)response.Data).Select<System.Collections.Generic.KeyValuePair<string, string>, string>((Func<System.Collections.Generic.KeyValuePair<string, string>, string>)(x => x.Key + ":" + x.Value)));

        #endregion Helpers

        /// <summary>
        /// The linked source makes the timeout and the caller's token both cancel every step,
        /// including the final log push. The source is disposed when the using block ends.
        /// </summary>
        public async Task SendStockDataAsync(string deviceUUID, LiveDataResponseDTO data, TimeSpan timeout, CancellationToken cancellationToken_outer)
        {
            using (CancellationTokenSource linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken_outer))
            {
                linkedCts.CancelAfter(timeout);
                CancellationToken cancellationToken = linkedCts.Token;

                // Awaited before any device lookup or connection, so a blocked device never gets
                // an SSH session.
                await BlockUnsupportedAsync(deviceUUID, cancellationToken, "SendStockDataAsync");

                DeviceDTOV2 deviceInfo = await deviceServiceV2.GetDeviceAsync(deviceUUID, cancellationToken);
                // IPAddress.Parse throws FormatException if the stored address is not a valid IP,
                // before any connection is attempted. The using block disposes the SSH context
                // before the log entry is pushed.
                using (ISSHClientContext sshclient = await SSHClientContextFactory.CreateAsync(IPAddress.Parse(deviceInfo.ENet.IPAddress), deviceInfo.ENet.Port, cancellationToken))
                {
                    IElitePiCommands cmds = await sshclient.GetElitePiCommandsAsync();
                    // Stock payload is tagged 3 and followed by an empty line tagged 9; the
                    // weather and news sends differ only in the first tag.
                    await cmds.SendLiveDataLinesAsync(new (string, byte)[] { (data.DataProprietary, 3), (string.Empty, 9) }, cancellationToken);
                }
                // Pushed only after the send completes; if the send throws, no log entry is
                // written.
                await this.deviceServiceV2.PushDeviceLogAsync(null, $"Sent stocks data for {deviceUUID}", LogLevel.Information, deviceUUID, this.FormatStockData(data), (ILogger)this.logger, cancellationToken);
            }
        }

        /// <summary>
        /// Same flow as SendStockDataAsync, with the weather tag and weather log text.
        /// </summary>
        public async Task SendWeatherDataAsync(string deviceUUID, LiveDataResponseDTO data, TimeSpan timeout, CancellationToken cancellationToken_outer)
        {
            using (CancellationTokenSource linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken_outer))
            {
                linkedCts.CancelAfter(timeout);
                CancellationToken cancellationToken = linkedCts.Token;

                await BlockUnsupportedAsync(deviceUUID, cancellationToken, "SendWeatherDataAsync");

                DeviceDTOV2 deviceInfo = await this.deviceServiceV2.GetDeviceAsync(deviceUUID, cancellationToken);
                using (ISSHClientContext sshclient = await SSHClientContextFactory.CreateAsync(IPAddress.Parse(deviceInfo.ENet.IPAddress), deviceInfo.ENet.Port, cancellationToken))
                {
                    IElitePiCommands cmds = await sshclient.GetElitePiCommandsAsync();
                    // Weather payload uses tag 2, then the same empty line tagged 9.
                    await cmds.SendLiveDataLinesAsync(new (string, byte) [] { (data.DataProprietary, 2), (string.Empty, 9) }, cancellationToken);
                }
                await this.deviceServiceV2.PushDeviceLogAsync(null, $"Sent weather data for {deviceUUID}", LogLevel.Information, deviceUUID, this.FormatWeatherData(data), this.logger, cancellationToken);
            }
        }

        /// <summary>
        /// Same flow as the stock and weather sends, with the news tag and the multi-line news
        /// formatter.
        /// </summary>
        public async Task SendNewsDataAsync(string deviceUUID, LiveDataNewsResponseDTO data, TimeSpan timeout, CancellationToken cancellationToken_outer)
        {
            using (CancellationTokenSource linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken_outer))
            {
                linkedCts.CancelAfter(timeout);
                CancellationToken cancellationToken = linkedCts.Token;

                await this.BlockUnsupportedAsync(deviceUUID, cancellationToken, nameof(SendNewsDataAsync));

                DeviceDTOV2 deviceInfo = await this.deviceServiceV2.GetDeviceAsync(deviceUUID, cancellationToken);
                using (ISSHClientContext? sshclient = await this.SSHClientContextFactory.CreateAsync(IPAddress.Parse(deviceInfo.ENet.IPAddress), deviceInfo.ENet.Port, cancellationToken))
                {
                    IElitePiCommands cmds = await sshclient.GetElitePiCommandsAsync();
                    // News payload uses tag 1, then the empty line tagged 9.
                    await cmds.SendLiveDataLinesAsync(new (string, byte) [] { (data.DataProprietary, 1), (string.Empty, 9)}, cancellationToken);
                }

                await this.deviceServiceV2.PushDeviceLogAsync(null, $"Sent news data for {deviceUUID}", LogLevel.Information, deviceUUID, FormatNewsData(data), this.logger, cancellationToken);
            }
        }

        /// <summary>
        /// Sends the current UTC time to the device as a formatted string. The linked source is
        /// disposed in finally on every exit path, including exceptions.
        /// </summary>
        public async Task<IRemoteOperationResultV2> UpdateGMTTimeAsync(string deviceUUID, TimeSpan timeout, CancellationToken cancellationToken_outer)
        {
            CancellationToken cancellationToken;
            var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken_outer);
            try
            {
                linkedCts.CancelAfter(timeout);
                cancellationToken = linkedCts.Token;

                await BlockUnsupportedAsync(deviceUUID, cancellationToken, nameof(UpdateGMTTimeAsync));

                // The wrapper invokes the lambda with deviceUUID; its result carries Success,
                // Duration and Error, which are copied into the returned DTO.
                var temp = await NetworkOperationWrapperNoLoggingThrowsAsync(deviceUUID, async (uuid) =>
                {
                    using var context = await GetElitePITotalClientAsync(uuid, cancellationToken);
                    // Taken after the connection opens, so connection delay does not make the sent
                    // time stale.
                    var utcNow = DateTime.UtcNow;
                    // Uses 12-hour "hh" with "tt" for the AM/PM marker, matching the local-time
                    // format.
                    var formattedDate = utcNow.ToString("MMMM dd, yyyy hh:mm:ss tt");
                    return await context.CommandSet1.UpdateTimeAsync(formattedDate, cancellationToken);
                }, cancellationToken);

                return new RemoteOperationResultDTOV2(temp.Success, temp.Duration, temp.Error);
            }
            finally
            {
                linkedCts.Dispose();
            }

        }

        /// <summary>
        /// Pings the device to learn its time zone, converts the current time into that zone, and
        /// sends the result. If the zone is missing, unknown or invalid, it falls back to this
        /// machine's local time.
        /// </summary>
        internal async Task<NetworkOperationResult<UpdateTimeResponse>> _UpdateLocalTimeAsync(string uuid, CancellationToken cancellationToken)
        {
            UpdateTimeResponse result = await NetworkOperationWrapperNoLoggingThrowsAsync(uuid, async (uuid) =>
            {
                using var context = await GetElitePITotalClientAsync(uuid, cancellationToken);
                // The ping comes first because its TimeZone drives the conversion below.
                PingResponse pingResponse = await context.CommandSet1.PingAsync(cancellationToken);
                // Fallback value, kept whenever one of the catches below runs.
                DateTime adjustedDate = DateTime.Now;
                try
                {
                    // A null TimeZone throws here and is caught below, so a missing zone falls
                    // back instead of failing the update.
                    ArgumentNullException.ThrowIfNull(pingResponse.TimeZone, nameof(pingResponse.TimeZone));
                    // The lookup uses this machine's zone database; an id it lacks raises
                    // TimeZoneNotFoundException, and a null Id raises ArgumentNullException, both
                    // caught.
                    var serverTimeZone = TimeZoneInfo.FindSystemTimeZoneById(pingResponse.TimeZone.Id);
                    // Converts the host's current UTC instant to the device zone's wall clock; for
                    // example 12:00 UTC in a zone at +2 hours gives 14:00.
                    adjustedDate = TimeZoneInfo.ConvertTimeFromUtc(DateTime.Now.ToUniversalTime(), serverTimeZone);
                }
                catch (InvalidTimeZoneException itzex)
                {
                    // Only these three exception types are caught; anything else propagates into
                    // the wrapper.
                    logger.LogError(itzex, $"Invalid Time Zone Exception: '{pingResponse.TimeZone.Id}'");
                }
                catch (TimeZoneNotFoundException tznfex)
                {
                    logger.LogError(tznfex, $"Time Zone Not Found Exception '{pingResponse.TimeZone.Id}'");
                }
                catch (ArgumentNullException ex)
                {
                    logger.LogError(ex, $"Time Zone Argument Null Exception");
                }
                // Same culture-dependent 12-hour format as the UTC update.
                var formattedDate = adjustedDate.ToString("MMMM dd, yyyy hh:mm:ss tt");
                return await context.CommandSet1.UpdateTimeAsync(formattedDate, cancellationToken);
            }, cancellationToken);

            // Success and Error come from the response itself, which is also carried as the value.
            NetworkOperationResult<UpdateTimeResponse> NetOpResult = new NetworkOperationResult<UpdateTimeResponse>(result.Success, result.Error, result);
            return NetOpResult;
        }

        /// <summary>
        /// Public entry for the local-time update: it applies the timeout and the support check,
        /// then delegates to _UpdateLocalTimeAsync.
        /// </summary>
        public async Task<IRemoteOperationResultV2> UpdateLocalTimeAsync(string deviceUUID, TimeSpan timeout, CancellationToken cancellationToken_outer)
        {
            CancellationToken cancellationToken;
            var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken_outer);
            try
            {
                linkedCts.CancelAfter(timeout);
                cancellationToken = linkedCts.Token;

                await BlockUnsupportedAsync(deviceUUID, cancellationToken, nameof(UpdateLocalTimeAsync));

                var temp = await this._UpdateLocalTimeAsync(deviceUUID, cancellationToken);

                // A null response value yields a Duration of TimeSpan.Zero rather than an
                // exception.
                return new RemoteOperationResultDTOV2(temp.Success, temp.Value?.Duration ?? TimeSpan.Zero, temp.Error);
            }
            finally
            {
                linkedCts.Dispose();
            }
        }

        /// <summary>
        /// Restarts the device hardware without first awaiting BlockUnsupportedAsync, unlike the
        /// time and live-data operations.
        /// </summary>
        public async Task<IRemoteOperationResultV2> RebootHardwareSystemAsync(string deviceUUID, TimeSpan timeout, CancellationToken cancellationToken_outer)
        {
            CancellationToken cancellationToken;
            var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken_outer);
            try
            {
                linkedCts.CancelAfter(timeout);
                cancellationToken = linkedCts.Token;

                var temp = await NetworkOperationWrapperNoLoggingThrowsAsync<IRestartDeviceReponse?>(deviceUUID, async (uuid) =>
                {
                    using (IContext context = await GetElitePITotalClientAsync(uuid, cancellationToken))
                    {
                        // The Restarting status is pushed before the command, so it is already set
                        // if the restart throws; the catch does not revert it.
                        await deviceAdvancedServiceV2.PushDeviceStatusAsync(uuid, DeviceStatusV2.Restarting, cancellationToken);
                        try
                        {
                            return await context.CommandSet1.RestartDeviceAsync(cancellationToken);
                        }
                        catch (Exception ex)
                        {
                            // CancellationToken.None lets the failure entry be written even after
                            // the timeout has cancelled the linked token; the exception is then
                            // rethrown.
                            await deviceServiceV2.PushDeviceLogAsync(ex, "Hardware Restart Failed", LogLevel.Error, deviceUUID, $"Hardware restart failed with error {ex.Message}", logger, CancellationToken.None);
                            throw;
                        }
                    }
                }, cancellationToken);

                // Runs whenever the wrapper returns without throwing, whatever temp.Success holds.
                await deviceServiceV2.PushDeviceLogAsync(null, "Hardware Restart successful", LogLevel.Information, deviceUUID, "Hardware Restart successfully initiated", logger, cancellationToken);
                return new RemoteOperationResultDTOV2(temp.Success, temp.Duration, temp.Error);
            }
            finally
            {
                linkedCts.Dispose();
            }
        }

        /// <summary>
        /// Treats a successful client-context creation as a ping; no device command is sent. The
        /// connection uses the network token, which carries the timeout, while the wrapper gets the
        /// overall token.
        /// </summary>
        public async Task<IRemoteOperationResultV2> PingDeviceAsyncV2(string deviceUUID, TimeSpan timeout, CancellationToken networkoperationscancellationToken_outer, CancellationToken overallcancellationToken)
        {
            CancellationToken networkoperationscancellationToken;
            var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(networkoperationscancellationToken_outer);
            try
            {
                linkedCts.CancelAfter(timeout);
                networkoperationscancellationToken = linkedCts.Token;

                // Captured before the wrapper runs, so every reported duration includes connection
                // time.
                var start = DateTime.UtcNow;
                try
                {
                    var temp = await NetworkOperationWrapperNoLoggingThrowsAsync(deviceUUID, async (uuid) =>
                    {
                        using var context = await GetElitePITotalClientAsync(uuid, networkoperationscancellationToken);
                        // The reported Duration runs from start to the moment the context opened.
                        return new PingResponse()
                        {
                            Success = true,
                            When = DateTime.UtcNow,
                            Duration = DateTime.UtcNow - start
                        };
                    }, overallcancellationToken);
                    return new RemoteOperationResultDTOV2(temp.Success, temp.Duration, temp.Error);
                }
                catch (OperationCanceledException oce)
                {
                    // Covers TaskCanceledException as well, so a timeout becomes a failed result
                    // instead of an exception.
                    return new RemoteOperationResultDTOV2(false, DateTime.UtcNow - start, new ErrorDTO(oce));
                }
                catch (TotalClientCannotConnectException tccce)
                {
                    // A device that cannot be reached also becomes a failed result; every other
                    // exception is logged and rethrown.
                    return new RemoteOperationResultDTOV2(false, DateTime.UtcNow - start, new ErrorDTO(tccce));
                }
                catch (Exception ex)
                {
                    logger.LogError(ex, $"Failed to ping device {deviceUUID}");
                    throw;
                }
            }
            finally
            {
                linkedCts.Dispose();
            }
        }

        /// <summary>
        /// Uses one token for both the network and the overall role.
        /// </summary>
        public Task<IRemoteOperationResultV2> PingDeviceAsync(string deviceUUID, TimeSpan timeout, CancellationToken cancellationToken)
        {
            return PingDeviceAsyncV2(deviceUUID, timeout, cancellationToken, cancellationToken);
        }


        /// <summary>
        /// Overload that supplies a progress callback which does nothing.
        /// </summary>
        public async Task<GetTimeZoneResponseDTO> GetTimeZoneAsync(string deviceUUID, TimeSpan timeout, CancellationToken cancellationToken) => 
            await GetTimeZoneAsync(deviceUUID, _ => Task.CompletedTask, timeout, cancellationToken);

        /// <summary>
        /// Sets the device time zone, then refreshes the stored device details. Any exception from
        /// either step is logged and rethrown.
        /// </summary>
        public async Task SetTimeZoneAsync(string deviceUUID, string timeZoneId, TimeSpan timeout, CancellationToken cancellationToken_outer)
        {
            CancellationToken cancellationToken;
            var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken_outer);
            try
            {
                linkedCts.CancelAfter(timeout);
                cancellationToken = linkedCts.Token;

                await BlockUnsupportedAsync(deviceUUID, cancellationToken, nameof(SetTimeZoneAsync));

                try
                {
                    var op = await NetworkOperationWrapperNoLoggingThrowsAsync(deviceUUID, async (uuid) =>
                    {
                        var coninfo = await this.GetConnectionInfoV2(uuid, cancellationToken);
                        using IContext context = await GetElitePITotalClientAsync(uuid, cancellationToken);
                        var dinfo = await this.deviceServiceV2.GetDeviceAsync(uuid, cancellationToken);
                        await context.CommandSet1.SetTimeZoneAsync(timeZoneId, cancellationToken);
                        return true;
                    }, cancellationToken);

                    // Runs only after the set succeeds. It has its own default timeout but takes
                    // the linked token, so the outer timeout still bounds it.
                    await RefreshDeviceDetailsAsync(deviceUUID, RemoteServiceDefaults.RefreshDeviceDetailsTimeout, cancellationToken);
                }
                catch (Exception ex)
                {
                    logger.LogError(ex, $"Failed to set time zone");
                    throw;
                }
            }
            finally
            {
                linkedCts.Dispose();
            }

        }

        /// <summary>
        /// Forwards to UploadCollectionAsync with unchanged arguments.
        /// </summary>
        public Task UploadCollection(string deviceUUID, Stream collectionstream, TimeSpan timeout, CancellationToken cancellationToken_outer) =>
            UploadCollectionAsync(deviceUUID, collectionstream, timeout, cancellationToken_outer);

        /// <summary>
        /// Forwards to the default design collection download.
        /// </summary>
        public Task<DownloadCollectionResponseWithStreamV2> DownloadCollectionAsync(string deviceUUID, Func<BackgroundProgressDTOs, Task> backgroundprogressaction, TimeSpan timeout, CancellationToken cancellationToken_outer) =>
            DownloadDefaultDesignCollectionAsync(deviceUUID, backgroundprogressaction, timeout, cancellationToken_outer);

        /// <summary>
        /// Builds connection details from the stored ENet address and port; an address that is not
        /// a valid IP makes Parse throw FormatException.
        /// </summary>
        private async Task<ConnectionInfo> GetConnectionInfoV2(string deviceUUID, CancellationToken cancellationToken)
        {
            DeviceDTOV2 deviceInfo = await deviceServiceV2.GetDeviceAsync(deviceUUID, cancellationToken);
            return new ConnectionInfo() { Address = IPAddress.Parse(deviceInfo.ENet.IPAddress), Port = deviceInfo.ENet.Port };
        }
    }
}
