/*
 * Reboots the hardware of every device the device service returns, one device at a time, under
 * each device's keyed lock, with progress on the Hangfire console. A failed reboot raises an error
 * notification and a log entry, and the loop continues with the next device.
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

public class RestartHardwareJobs
{
	private readonly IKeyedSemaphore _semaphore;

	private readonly ILogger<RestartHardwareJobs> logger;

	private readonly INotificationServiceV2 notifications;

	private readonly IRemoteServiceV2 remoteTasks;

	private readonly IDeviceServiceV2 deviceServiceV2;

	public RestartHardwareJobs(ILogger<RestartHardwareJobs> logger, IDeviceServiceV2 deviceServiceV2, IRemoteServiceV2 remoteTasks, INotificationServiceV2 notifications, IKeyedSemaphore keyedSemaphore)
	{
		this.logger = logger ?? throw new ArgumentNullException("logger");
		this.notifications = notifications ?? throw new ArgumentNullException("notifications");
		_semaphore = keyedSemaphore ?? throw new ArgumentNullException("keyedSemaphore");
		this.remoteTasks = remoteTasks ?? throw new ArgumentNullException("remoteTasks");
		this.deviceServiceV2 = deviceServiceV2 ?? throw new ArgumentNullException("deviceServiceV2");
	}

	/// <summary>
	/// A 0-second wait on Hangfire's distributed lock keeps a second run of this method from
	/// executing alongside the first.
	/// </summary>
	[DisableConcurrentExecution(0)]
	public async Task BackgroundStep(PerformContext context)
	{
		// No filter and no empty check: with zero devices, pb1_inc becomes double infinity, the
		// loop runs no iterations, and the bar is simply set to 100.
		DeviceDTOV2[] devices = await deviceServiceV2.GetDevicesAsync(context.CancellationToken.ShutdownToken);
		context.WriteLine($"Restarting Hardware for {devices.Length} Devices.");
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
				// A TimeoutException raised outside the inner try, for example by the lock call,
				// is caught below, and that device's progress step is skipped.
				using (_semaphore.Lock(device.DeviceUUID, TimeSpan.FromMilliseconds(35000.0)))
				{
					try
					{
						// Cancelled by the job's shutdown token rather than the loop's token.
						await remoteTasks.RebootHardwareSystemAsync(device.DeviceUUID, RemoteServiceDefaults.RebootHardwareSystemTimeout, context.CancellationToken.ShutdownToken);
					}
					catch (Exception ex2)
					{
						await notifications.PushNotificationAsync("Off-line: Failed to reboot device " + device.DeviceUUID, MessageTypes.Error, context.CancellationToken.ShutdownToken);
						logger.LogError(ex2, "Failed to reboot device " + device.DeviceUUID);
						context.WriteLine("Failed to reboot device " + device.DeviceUUID);
					}
					// Unsynchronised, which works because devices run one after another; with 3
					// devices the bar reads 33.3, 66.7, then 100.
					pb1_val += pb1_inc;
					pb1_onlinedevices.SetValue(Math.Min(100.0, Math.Max(1.0, pb1_val)));
				}
			}
			catch (TimeoutException ex)
			{
				logger.LogError(ex, "TimeoutException Failed to reboot device " + device.DeviceUUID);
				context.WriteLine("TimeoutException Failed to reboot device " + device.DeviceUUID);
			}
		});
		// Forces a full bar even when timed-out devices skipped their increment.
		pb1_onlinedevices.SetValue(100);
	}
}
