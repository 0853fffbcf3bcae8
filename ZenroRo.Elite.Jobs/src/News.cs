/*
 * Supplies the news-specific steps of UpdateAnythingJobs: grouping the devices that need news,
 * fetching one news response per subscription and feed type, and sending that response to a single
 * device.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZenroRo.Core.Tools.Collections;
using ZenroRo.Elite.Jobs.Abstractions;
using ZenroRo.Elite.TotalClient.Abstractions.Data;
using ZenroRo.Elite.TotalClient.Abstractions.DeviceV2;
using ZenroRo.Elite.TotalClient.Abstractions.ElitePlus.LiveData;
using ZenroRo.Elite.TotalClient.Abstractions.NotificationV2;
using ZenroRo.Elite.TotalClient.Abstractions.RemoteServicesV2;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace ZenroRo.Elite.Jobs;

public class News : UpdateAnythingJobs<LiveDataNewsResponseDTO, NewsFeedType>
{
	public News(ILogger<UpdateAnythingJobs<LiveDataNewsResponseDTO, NewsFeedType>> logger, IDeviceServiceV2 deviceServiceV2, IRemoteServiceV2 remoteTasks, INotificationServiceV2 notifications, ILiveDataAPI liveDataAPI, IKeyedSemaphore keyedSemaphore, IOptions<BackgroundJobOptions> backgroundJobOptions)
		: base(logger, deviceServiceV2, remoteTasks, notifications, liveDataAPI, keyedSemaphore, backgroundJobOptions)
	{
		base.JobName = "News";
	}

	protected override async Task<TupleSubscriptionDevices[]> GetDevicesForLiveServiceData10Async(CancellationToken cancellationToken)
	{
		var array = await deviceServiceV2.GetDevicesNeedingNewsAsync(cancellationToken);
		// Rows that share both subscription token and feed type become one group of device UUIDs,
		// so the live-data API is queried once per pair: rows (A,X,d1), (A,X,d2) and (A,Y,d3) give
		// (A,X,[d1,d2]) and (A,Y,[d3]).
		return (from x in array.GroupBy(delegate(DevicesNeedingNewsDTOV2 x)
				{
					return new
					{
						Token = x.SubscriptionAccessToken,
						NewsFeedType = x.NewsFeedType
					};
				}, delegate(DevicesNeedingNewsDTOV2 x)
				{
					return x.DeviceUUID;
				})
			select new TupleSubscriptionDevices(x.Key.Token, x.ToArray(), x.Key.NewsFeedType)).ToArray();
	}

	protected override async Task<TupleSubscriptionAPIResult> GetLiveServiceData20Async(TupleSubscriptionDevices item, CancellationToken cancellationToken)
	{
		// item.parm carries the group's feed type from the grouping step.
		LiveDataNewsResponseDTO lastResponse = await liveDataAPI.GetNewsDataAsync(item.SubscriptionAccessToken, item.parm);
		// A null or blank DataProprietary, or a null NewsItems, throws here, so an incomplete
		// response is not returned for the devices.
		System.ArgumentNullException.ThrowIfNull(lastResponse.DataProprietary, "Response.DataProprietary is null");
		System.ArgumentException.ThrowIfNullOrWhiteSpace(lastResponse.DataProprietary, "Response.DataProprietary is blank");
		System.ArgumentNullException.ThrowIfNull(lastResponse.NewsItems, "Response.NewsItems is null");
		return new TupleSubscriptionAPIResult(item.SubscriptionAccessToken, item.DeviceUUIDs, lastResponse);
	}

	protected override async Task<(string, string)> SendLiveData30Async(string DeviceUUID, LiveDataNewsResponseDTO response, CancellationToken cancellationToken)
	{
		// Sends the whole grouped response to one device, bounded by the news send timeout and the
		// caller's token.
		await remoteTasks.SendNewsDataAsync(DeviceUUID, response, RemoteServiceDefaults.SendNewsDataTimeout, cancellationToken);
		// A short title plus a device-specific message describing the send.
		return ("News Sent", "News Sent to " + DeviceUUID);
	}
}
