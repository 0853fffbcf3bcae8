/*
 * Restarts the software of every device the device service returns, one device at a time, with
 * each restart done under a keyed lock on the device's UUID. A failed restart sends an error
 * notification, logs, writes to the console, and moves on; progress is shown on a Hangfire console
 * bar.
 */
using ZenroRo.Core.Tools.Collections;
using ZenroRo.Elite.TotalClient.Abstractions.NotificationV2;
using ZenroRo.Elite.TotalClient.Abstractions.RemoteServicesV2;
using ZenroRo.Elite.TotalClient.Abstractions.DeviceV2;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;
using Hangfire;
using Hangfire.Console;
using Hangfire.Console.Progress;
using Hangfire.Server;
using System.Linq;

namespace ZenroRo.Elite.Jobs;

public class RestartSoftwareJobs
{
	private readonly IKeyedSemaphore _semaphore;

	private readonly ILogger<RestartSoftwareJobs> logger;

	private readonly INotificationServiceV2 notifications;

	private readonly IRemoteServiceV2 remoteTasks;

	private readonly IDeviceServiceV2 deviceServiceV2;

	public RestartSoftwareJobs(ILogger<RestartSoftwareJobs> logger, IDeviceServiceV2 deviceServiceV2, IRemoteServiceV2 remoteTasks, INotificationServiceV2 notifications, IKeyedSemaphore keyedSemaphore)
	{
		this.logger = logger ?? throw new ArgumentNullException("logger");
		this.notifications = notifications ?? throw new ArgumentNullException("notifications");
		_semaphore = keyedSemaphore ?? throw new ArgumentNullException("keyedSemaphore");
		this.remoteTasks = remoteTasks ?? throw new ArgumentNullException("remoteTasks");
		this.deviceServiceV2 = deviceServiceV2 ?? throw new ArgumentNullException("deviceServiceV2");
	}

	/// <summary>
	/// Hangfire takes a distributed lock for this method with a 0-second wait, so overlapping runs
	/// cannot execute together.
	/// </summary>
	[DisableConcurrentExecution(0)]
	public async Task BackgroundStep(PerformContext context)
	{
		// Every device is taken. If the list is empty, dividing 100.0 by zero gives infinity
		// rather than throwing, no iteration runs, and the bar ends at 100.
		DeviceDTOV2[] devices = await deviceServiceV2.GetDevicesAsync(context.CancellationToken.ShutdownToken);
		context.WriteLine($"Restarting Software for {devices.Length} Devices.");
		IProgressBar pb1_onlinedevices = context.WriteProgressBar();
		double pb1_inc = 100.0 / (double)devices.Length;
		double pb1_val = 0.0;
		await Parallel.ForEachAsync(devices, new ParallelOptions
		{
			MaxDegreeOfParallelism = 1,
			CancellationToken = context.CancellationToken.ShutdownToken
		}, async delegate(DeviceDTOV2 device, System.Threading.CancellationToken token)
		{
			try
			{
				// Holds the device's key for the whole restart. A TimeoutException from outside
				// the inner try, for example from the lock call, is logged below without advancing
				// progress.
				using (_semaphore.Lock(device.DeviceUUID, TimeSpan.FromMilliseconds(35000.0)))
				{
					try
					{
						// Bounded by the restart timeout and cancelled through the shutdown token,
						// not the per-iteration token.
						await remoteTasks.RestartSoftwareAsync(device.DeviceUUID, RemoteServiceDefaults.RestartSoftwareTimeout, context.CancellationToken.ShutdownToken);
					}
					catch (Exception ex2)
					{
						await notifications.PushNotificationAsync("Off-line: Failed to restart device " + device.DeviceUUID, MessageTypes.Error, context.CancellationToken.ShutdownToken);
						logger.LogError(ex2, "Failed to restart device " + device.DeviceUUID);
						context.WriteLine("Failed to restart device " + device.DeviceUUID);
					}
					// Shared between iterations without a lock; with MaxDegreeOfParallelism 1 and
					// 5 devices, it steps 20, 40, 60, 80 and 100 in order.
					pb1_val += pb1_inc;
					pb1_onlinedevices.SetValue(Math.Min(100.0, Math.Max(1.0, pb1_val)));
				}
			}
			catch (TimeoutException ex)
			{
				logger.LogError(ex, "TimeoutException Failed to restart device " + device.DeviceUUID);
				context.WriteLine("TimeoutException Failed to restart device " + device.DeviceUUID);
			}
		});
		// Completes the bar even when some devices timed out before their step.
		pb1_onlinedevices.SetValue(100);
	}
}
