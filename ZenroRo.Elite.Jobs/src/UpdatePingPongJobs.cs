/*
 * Pings the devices reported online or offline, then announces status changes. A Hangfire job
 * fetches all devices once and splits them by reported status into an online list and an offline
 * list, which are checked in two passes one after the other. Online devices get a short ping whose
 * failure is only logged. Offline devices get a longer ping, and the outcome is pushed as a
 * device-log entry. Each ping runs inside Parallel.ForEachAsync under a keyed lock on the device
 * UUID. After both passes the device list is fetched again and compared with the first snapshot,
 * and a notification is pushed for each device whose status changed.
 */
using Hangfire;
using ZenroRo.Core.Tools.Collections;
using ZenroRo.Elite.TotalClient.Abstractions.DeviceV2;
using ZenroRo.Elite.TotalClient.Abstractions.NotificationV2;
using ZenroRo.Elite.TotalClient.Abstractions.RemoteServicesV2;
using Hangfire.Console;
using Hangfire.Console.Progress;
using Hangfire.Server;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using ZenroRo.Elite.Jobs.Abstractions;

namespace ZenroRo.Elite.Jobs;

public class UpdatePingPongJobs
{
    private readonly IKeyedSemaphore _semaphore;
    /// <summary>
    /// MaxConcurrentThreads from these options caps how many devices each pass pings at the same
    /// time.
    /// </summary>
    private readonly IOptions<BackgroundJobOptions> backgroundJobOptions;
    private readonly ILogger<UpdatePingPongJobs> logger;
    private readonly INotificationServiceV2 notifications;
    private readonly IRemoteServiceV2 remoteTasks;
    private readonly IDeviceServiceV2 deviceServiceV2;

    public UpdatePingPongJobs(
        ILogger<UpdatePingPongJobs> logger,
        IDeviceServiceV2 deviceServiceV2,
        IRemoteServiceV2 remoteTasks,
        INotificationServiceV2 notifications,
        IKeyedSemaphore keyedSemaphore,
        IOptions<BackgroundJobOptions> backgroundJobOptions)
    {
        // Every dependency is required, and a null argument throws ArgumentNullException at
        // construction.
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        this.remoteTasks = remoteTasks ?? throw new ArgumentNullException(nameof(remoteTasks));
        this.notifications = notifications ?? throw new ArgumentNullException(nameof(notifications));
        _semaphore = keyedSemaphore ?? throw new ArgumentNullException(nameof(keyedSemaphore));
        this.backgroundJobOptions = backgroundJobOptions ?? throw new ArgumentNullException(nameof(backgroundJobOptions));
        this.remoteTasks = remoteTasks ?? throw new ArgumentNullException(nameof(remoteTasks));
        this.deviceServiceV2 = deviceServiceV2 ?? throw new ArgumentNullException(nameof(deviceServiceV2));
    }

    /// <summary>
    /// Devices that were offline get 30 s per ping, six times the 5 s that online devices get.
    /// </summary>
    static readonly TimeSpan DefaultTimeout_offline = TimeSpan.FromMilliseconds(30000);
    static readonly TimeSpan DefaultTimeout_online = TimeSpan.FromMilliseconds(5000);
    /// <summary>
    /// The wait for a device lock is 35 s, which is longer than either ping limit.
    /// </summary>
    static readonly TimeSpan devicelocktimeout = TimeSpan.FromMilliseconds(35000);

    /// <summary>
    /// With a zero-second timeout, Hangfire's distributed lock makes a run that finds another run
    /// of this job in progress fail at once instead of waiting.
    /// </summary>
    [DisableConcurrentExecution(0)]
    public async Task OnlineChecker(PerformContext context)
    {
        // This snapshot picks the devices to ping and is also the baseline for change detection at
        // the end. Devices with any other status are in neither list and are not pinged.
        List<DeviceDTOV2> allDevices = (await deviceServiceV2.GetDevicesAsync(context.CancellationToken.ShutdownToken)).ToList();
        List<DeviceDTOV2> offlineDevices = allDevices.Where(x => x.DeviceStatus == DeviceStatusV2.Offline).ToList();
        List<DeviceDTOV2> onlineDevices = allDevices.Where(x => x.DeviceStatus == DeviceStatusV2.Online).ToList();
        context.WriteLine($"Checking {allDevices.Count} Devices of which {offlineDevices.Count} are already offline.");
        {
            context.WriteLine($"Checking On-line {onlineDevices.Count} Devices.");
            IProgressBar pb1_onlinedevices = context.WriteProgressBar();
            // Each finished device advances the bar by this share. For example, 40 devices give
            // 2.5 points each.
            double pb1_inc = 100.0 / onlineDevices.Count;
            double pb1_val = 0.0;

            await Parallel.ForEachAsync(onlineDevices, new ParallelOptions
            {
                MaxDegreeOfParallelism = backgroundJobOptions.Value.MaxConcurrentThreads,
                CancellationToken = context.CancellationToken.ShutdownToken
            }, async (device, token) =>
            {
                try
                {
                // The lock is keyed by device UUID, so any other code holding the same key on this
                // semaphore makes this device wait for up to 35 s.
                using (_semaphore.Lock(device.DeviceUUID, devicelocktimeout, nameof(OnlineChecker)))
                {
                    string offlinemessage = $"Could not verify Device Status {device.DeviceUUID}";
                    try
                    {
                        // The linked token cancels the ping when either the pass token or the
                        // 5-second timer fires.
                        CancellationTokenSource cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(token, new CancellationTokenSource(DefaultTimeout_online).Token);
                        IRemoteOperationResultV2 response = await remoteTasks.PingDeviceAsyncV2(device.DeviceUUID, RemoteServiceDefaults.PingDeviceV2Timeout, cancellationTokenSource.Token, token);
                        // A failed ping is only logged here. Notifications come solely from the
                        // re-fetch after both passes.
                        if (!response.Success)
                        {
                            logger.LogWarning(offlinemessage);
                            context.WriteLine(offlinemessage);
                        }
                    }
                    catch (TaskCanceledException) { }
                    catch (Exception ex)
                    {
                        // Any other exception is reported like a failed ping. A
                        // TaskCanceledException, caught just above, writes nothing and still
                        // advances the bar.
                        logger.LogWarning(ex, offlinemessage);
                        context.WriteLine(offlinemessage);
                    }
                    pb1_val += pb1_inc;
                    // The value is clamped to the range 1–100. For example, with 200 devices each
                    // step is 0.5, but the first device already shows 1.
                    pb1_onlinedevices.SetValue(Math.Min(100, Math.Max(1, pb1_val)));
                }}
                catch (TimeoutException tme)
                {
                    // A TimeoutException raised anywhere inside the outer try, such as while
                    // taking the lock, skips the device without advancing the bar.
                    logger.LogError(tme, $"TimeoutException Could not verify Device Status {device.DeviceUUID}");
                    context.WriteLine($"TimeoutException Could not verify Device Status {device.DeviceUUID}");
                }
                
            });
            // Setting 100 fills the bar even when devices were skipped or the list was empty.
            pb1_onlinedevices.SetValue(100);
        }
        
        {
            context.WriteLine($"Checking Off-line {offlineDevices.Count} Devices.");
            IProgressBar pb1_offlinedevices = context.WriteProgressBar();
            double pb2_inc = 100.0 / offlineDevices.Count;
            double pb2_val = 0.0;

            await Parallel.ForEachAsync(offlineDevices, new ParallelOptions
            {
                MaxDegreeOfParallelism = backgroundJobOptions.Value.MaxConcurrentThreads,
                CancellationToken = context.CancellationToken.ShutdownToken
            }, async (device, token) =>
            {
                try
                {
                    string offlinemessage = $"Device {device.DeviceUUID} Still Offline";
                    string offlinetitle = $"Device is still offline";
                    using (_semaphore.Lock(device.DeviceUUID, devicelocktimeout, nameof(OnlineChecker)))
                    {
                        try
                        {
                            // This is the same token linking as the online pass, but with the
                            // 30-second limit.
                            CancellationTokenSource cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(token, new CancellationTokenSource(DefaultTimeout_offline).Token);
                            IRemoteOperationResultV2 response = await remoteTasks.PingDeviceAsync(device.DeviceUUID, RemoteServiceDefaults.PingDeviceTimeout, cancellationTokenSource.Token);
                            // A successful ping pushes a "back online" device-log entry. A failed
                            // ping pushes "still offline". Both entries use Information level.
                            if (response.Success)
                            {
                                await deviceServiceV2.PushDeviceLogAsync(null, $"Device {device.DeviceUUID} Back Online", LogLevel.Information, device.DeviceUUID, "Device is back online", logger, context.CancellationToken.ShutdownToken);
                            }
                            else
                            {
                                context.WriteLine(offlinemessage);
                                await deviceServiceV2.PushDeviceLogAsync(null, offlinemessage, LogLevel.Information, device.DeviceUUID, offlinetitle, logger, context.CancellationToken.ShutdownToken);
                            }
                        }
                        catch (Exception)
                        {
                            // Any exception here counts as still offline, including one from the
                            // "back online" log push.
                            context.WriteLine(offlinemessage);
                            await deviceServiceV2.PushDeviceLogAsync(null, offlinemessage, LogLevel.Information, device.DeviceUUID, offlinetitle, logger, context.CancellationToken.ShutdownToken);
                        }

                    pb2_val += pb2_inc;
                    pb1_offlinedevices.SetValue(Math.Min(100, Math.Max(1, pb2_val)));
                    }
                }
                catch (TimeoutException tme)
                {
                    logger.LogError(tme, $"TimeoutException Could not verify Device Status {device.DeviceUUID}");
                    context.WriteLine($"TimeoutException Could not verify Device Status {device.DeviceUUID}");
                }
            });
            pb1_offlinedevices.SetValue(100);
        }
        
        context.WriteLine($"Sending notifications...");
        // The second fetch shows each device's status after both passes. Only differences from the
        // first snapshot are notified.
        List<DeviceDTOV2> offlinenow = (await deviceServiceV2.GetDevicesAsync(context.CancellationToken.ShutdownToken)).ToList();
        List<DeviceDTOV2> offlineDevicesnow = offlinenow.Where(x => x.DeviceStatus == DeviceStatusV2.Offline).ToList();
        List<DeviceDTOV2> onlineDevicesnow = offlinenow.Where(x => x.DeviceStatus == DeviceStatusV2.Online).ToList();
        // A device counts as newly offline if it is offline now but was not offline at the start.
        // For example, offline {A} before and {A, B} now yields B. A device that started with some
        // other status also qualifies.
        List<string> newlyoffline = offlineDevicesnow.Select(x => x.DeviceUUID).Except(offlineDevices.Select(x => x.DeviceUUID)).ToList();
        // A device counts as newly online if it is online now and was not in the first online
        // list.
        List<string> newlyonline = onlineDevicesnow.Select(x => x.DeviceUUID).Except(onlineDevices.Select(x => x.DeviceUUID)).ToList();
        foreach (string device in newlyoffline)
        {
            context.WriteLine($"Device {device} is now offline. 🚫");
            // Notifications are sent one at a time, offline ones first, each tagged with its own
            // message type.
            await notifications.PushNotificationAsync(BuildNotificationText(device), MessageTypes.PingDeviceOffline, context.CancellationToken.ShutdownToken);
        }
        foreach (string device in newlyonline)
        {
            context.WriteLine($"Device {device} is now online.  ⬆️");
            await notifications.PushNotificationAsync(BuildOnlineNotificationText(device), MessageTypes.PingDeviceOnline, context.CancellationToken.ShutdownToken);
        }
    }
    /// <summary>
    /// Text used for offline notifications; back-online notifications use their own text.
    /// </summary>
    internal static string BuildNotificationText(string device) => $"Device {device} is now offline. <a href=\"/ECM/Displays/Details/{device}\"> View Details </a> ";

    /// <summary>
    /// This builds the same details link as the offline text, with only the status word changed.
    /// </summary>
    private static string BuildOnlineNotificationText(string device) => $"Device {device} is now online. <a href=\"/ECM/Displays/Details/{device}\"> View Details </a> ";
}
