/*
 * Asks every online device to update its local time if needed, two devices at a time. The device
 * list is fetched once and filtered to online devices. Each device's call runs under a keyed lock
 * on its UUID with a 35-second wait. Failures are logged and written to the console without
 * stopping the other devices, and a progress bar advances per device and is set full at the end.
 */
using ZenroRo.Core.Tools.Collections;
using ZenroRo.Elite.TotalClient.Abstractions.DeviceV2;
using ZenroRo.Elite.TotalClient.Abstractions.NotificationV2;
using ZenroRo.Elite.TotalClient.Abstractions.RemoteServicesV2;

using Hangfire;
using Hangfire.Console;
using Hangfire.Server;

using Microsoft.Extensions.Logging;

using System;
using System.Linq;
using System.Threading.Tasks;


namespace ZenroRo.Elite.Jobs;



public class UpdateDateTimeJobs
{
    private readonly IKeyedSemaphore _semaphore;
    private readonly ILogger<UpdateDateTimeJobs> logger;
    private readonly INotificationServiceV2 notifications;
    private readonly IRemoteServiceV2 remoteTasks;
    private readonly IDeviceServiceV2 deviceServiceV2;
    public UpdateDateTimeJobs(ILogger<UpdateDateTimeJobs> logger, IDeviceServiceV2 deviceServiceV2, IRemoteServiceV2 remoteTasks, INotificationServiceV2 notifications, IKeyedSemaphore keyedSemaphore)
    {
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        this.notifications = notifications ?? throw new ArgumentNullException(nameof(notifications));
        this._semaphore = keyedSemaphore ?? throw new ArgumentNullException(nameof(keyedSemaphore));
        this.remoteTasks = remoteTasks ?? throw new ArgumentNullException(nameof(remoteTasks));
        this.deviceServiceV2 = deviceServiceV2 ?? throw new ArgumentNullException(nameof(deviceServiceV2));
    }


    /// <summary>
    /// A second run that cannot take the job's lock at once fails instead of waiting.
    /// </summary>
    [DisableConcurrentExecution(0)]
    public async Task BackgroundStep(PerformContext context)
    {
        var devices = await deviceServiceV2.GetDevicesAsync(context.CancellationToken.ShutdownToken);


        devices = devices.Where(x => x.DeviceStatus == DeviceStatusV2.Online).ToArray();

        context.WriteLine($"Updating time for {devices.Length} online devices.");
        var pb1_onlinedevices = context.WriteProgressBar(0, ConsoleTextColor.White);
        // The per-device step, e.g. 4 devices gives 25. With no devices the division gives
        // infinity without throwing, the loop does nothing and the bar is simply set to 100.
        var pb1_inc = 100.0 / devices.Length;
        double pb1_val = 0;
        await Parallel.ForEachAsync(devices, new ParallelOptions { MaxDegreeOfParallelism = 2, CancellationToken = context.CancellationToken.ShutdownToken }, async (device, token) =>
        {

            try
            {
                using var l = _semaphore.Lock(device.DeviceUUID, TimeSpan.FromMilliseconds(35000));//Alllow only a single instance of this routine to exist, in relation to the deviceId specified.
                try
                {
                    // Failures of the update are caught here, so the progress bar still advances
                    // for that device.
                    await remoteTasks.UpdateLocalTimeIfNeededAsync(device.DeviceUUID, RemoteServiceDefaults.UpdateLocalTimeIfNeededTimeout, token);
                }
                catch (Exception ex)
                {
                    logger.LogError(ex, $"Failed to update time for device {device.DeviceUUID}");
                    context.WriteLine($"Failed to update time for device {device.DeviceUUID}");
                }

                pb1_val += pb1_inc;
                // Clamped to 1–100. For example, with 3 devices the total reaches about 99.99,
                // which the final SetValue rounds up to full.
                pb1_onlinedevices.SetValue(Math.Min(100, Math.Max(1, pb1_val)));
            }
            catch (TimeoutException ex)
            {
                // A lock timeout skips this device's progress step, so the bar is short until the
                // final SetValue.
                logger.LogError(ex, $"TimeoutException Failed to update time for device {device.DeviceUUID}");
                context.WriteLine($"TimeoutException Failed to update time for device {device.DeviceUUID}");
            }
        });
        pb1_onlinedevices.SetValue(100);
    }

}
