/*
 * Imports a design library from each device that has no design collection yet, reporting to the
 * Hangfire console, the notification service and the logger. BackgroundStep fetches and filters
 * the device list, then visits the devices one at a time, each under a keyed lock on its UUID. A
 * failure on one device is reported and the loop moves on, so one offline device does not stop the
 * run.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZenroRo.Core.Tools.Collections;
using ZenroRo.Elite.TotalClient.Abstractions.ElitePlus.LiveData;
using ZenroRo.Elite.TotalClient.Abstractions.DeviceV2;
using ZenroRo.Elite.TotalClient.Abstractions.NotificationV2;
using ZenroRo.Elite.TotalClient.Abstractions.RemoteServicesV2;
using Hangfire;
using Hangfire.Console;
using Hangfire.Console.Progress;
using Hangfire.Server;
using Microsoft.Extensions.Logging;

namespace ZenroRo.Elite.Jobs;

public class ImportDesignCollectionsFromDevicesJobs
{
	private readonly IKeyedSemaphore _semaphore;

	private readonly ILogger<ImportDesignCollectionsFromDevicesJobs> logger;

	private readonly INotificationServiceV2 notifications;

	private readonly ILiveDataAPI liveDataAPI;

	private readonly IRemoteServiceV2 remoteTasks;

	private readonly IDeviceServiceV2 deviceServiceV2;

	public ImportDesignCollectionsFromDevicesJobs(ILogger<ImportDesignCollectionsFromDevicesJobs> logger, IDeviceServiceV2 deviceServiceV2, IRemoteServiceV2 remoteTasks, INotificationServiceV2 notifications, ILiveDataAPI liveDataAPI, IKeyedSemaphore keyedSemaphore)
	{
		this.logger = logger ?? throw new ArgumentNullException("logger");
		this.notifications = notifications ?? throw new ArgumentNullException("notifications");
		this.liveDataAPI = liveDataAPI ?? throw new ArgumentNullException("liveDataAPI");
		_semaphore = keyedSemaphore ?? throw new ArgumentNullException("keyedSemaphore");
		this.remoteTasks = remoteTasks ?? throw new ArgumentNullException("remoteTasks");
		this.deviceServiceV2 = deviceServiceV2 ?? throw new ArgumentNullException("deviceServiceV2");
	}

	/// <summary>
	/// Hangfire holds a distributed lock for this method while it runs, waiting 0 seconds to get
	/// it, so a second run cannot execute alongside the first.
	/// </summary>
	[DisableConcurrentExecution(0)]
	public async Task BackgroundStep(PerformContext context)
	{
		DeviceDTOV2[] devices = (from x in await deviceServiceV2.GetDevicesAsync(context.CancellationToken.ShutdownToken)
			where x.DesignCollectionUUID == null
			select x).ToArray();
		// With nothing to import, the job returns before any console output or progress bar.
		if (!devices.Any())
		{
			return;
		}
		context.WriteLine($"Import Design Libraries from  {devices.Length} Devices.");
		IProgressBar pb1_onlinedevices = context.WriteProgressBar();
		// Each device's share of the bar: with 4 devices, each finished device adds 25.
		double pb1_inc = 100.0 / (double)devices.Length;
		double pb1_val = 0.0;
		// One device at a time, which also keeps the unsynchronised pb1_val updates from racing.
		await Parallel.ForEachAsync(devices, new ParallelOptions
		{
			MaxDegreeOfParallelism = 1,
			CancellationToken = context.CancellationToken.ShutdownToken
		}, async delegate(DeviceDTOV2 device, CancellationToken token)
		{
			try
			{
				// The key stays held for the whole import. A TimeoutException raised outside the
				// inner try, for example by the lock call, is caught below, and that device's
				// progress step is skipped.
				using (_semaphore.Lock(device.DeviceUUID, TimeSpan.FromMilliseconds(35000.0)))
				{
					try
					{
						// A non-null result counts as an actual import; a null result means
						// nothing was imported, and nothing is reported.
						if (await remoteTasks.ImportCollectionIfNeededAsync(device.DeviceUUID, RemoteServiceDefaults.ImportCollectionIfNeededTimeout, token) != null)
						{
							await notifications.PushNotificationAsync("Imported Design Library from device " + device.DeviceUUID, MessageTypes.Success, context.CancellationToken.ShutdownToken);
							logger.LogInformation("Imported Design Library from device " + device.DeviceUUID);
							context.WriteLine("Imported Design Library from device " + device.DeviceUUID);
						}
					}
					catch (Exception ex2)
					{
						await notifications.PushNotificationAsync("Off-line: Failed to update device " + device.DeviceUUID, MessageTypes.Error, context.CancellationToken.ShutdownToken);
						logger.LogError(ex2, "Failed to update device " + device.DeviceUUID);
						context.WriteLine("Failed to update device " + device.DeviceUUID);
					}
					// Clamped to 1–100 so that floating-point drift cannot push the bar past 100.
					pb1_val += pb1_inc;
					pb1_onlinedevices.SetValue(Math.Min(100.0, Math.Max(1.0, pb1_val)));
				}
			}
			catch (TimeoutException ex)
			{
				logger.LogError(ex, "TimeoutException Failed to update device " + device.DeviceUUID);
				context.WriteLine("TimeoutException Failed to update device " + device.DeviceUUID);
			}
		});
		// Fills the bar even when timed-out devices skipped their step.
		pb1_onlinedevices.SetValue(100);
	}
}
