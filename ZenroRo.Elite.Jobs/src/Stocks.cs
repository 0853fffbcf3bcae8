/*
 * Pushes stock data to the devices that need it. Devices are grouped by subscription access token,
 * and stock data is fetched once per token and checked. The same response is then sent to each
 * device in that group, with a subject and a body listing the values.
 */
using ZenroRo.Core.Tools.Collections;

using ZenroRo.Elite.Jobs.Abstractions;

using ZenroRo.Elite.TotalClient.Abstractions.DeviceV2;
using ZenroRo.Elite.TotalClient.Abstractions.ElitePlus.LiveData;
using ZenroRo.Elite.TotalClient.Abstractions.NotificationV2;
using ZenroRo.Elite.TotalClient.Abstractions.RemoteServicesV2;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace ZenroRo.Elite.Jobs;

public class Stocks
    : UpdateAnythingJobs<LiveDataResponseDTO, string>
{
    public Stocks(ILogger<UpdateAnythingJobs<LiveDataResponseDTO, string>> logger, IDeviceServiceV2 deviceServiceV2, IRemoteServiceV2 remoteTasks, INotificationServiceV2 notifications, ILiveDataAPI liveDataAPI, IKeyedSemaphore keyedSemaphore, IOptions<BackgroundJobOptions> backgroundJobOptions)
        : base(logger, deviceServiceV2, remoteTasks, notifications, liveDataAPI, keyedSemaphore, backgroundJobOptions)
    {
        JobName = "Stocks";
    }

    /// <summary>
    /// Grouping means one API call per token: five devices sharing two tokens yield two entries,
    /// each with its device ids and the label "Stocks".
    /// </summary>
    protected override async Task<TupleSubscriptionDevices[]> GetDevicesForLiveServiceData10Async(CancellationToken cancellationToken)
    {
        return
        (from dev in await deviceServiceV2.GetDevicesNeedingStocksAsync(cancellationToken)
         group dev.DeviceUUID by new
         {
             dev.SubscriptionAccessToken
         } into x
         select new TupleSubscriptionDevices(x.Key.SubscriptionAccessToken, [.. x], "Stocks")).ToArray();
    }

    protected override async Task<TupleSubscriptionAPIResult> GetLiveServiceData20Async(TupleSubscriptionDevices item, CancellationToken cancellationToken)
    {
        var response = await liveDataAPI.GetStockDataAsync(item.SubscriptionAccessToken);
        // These checks throw before any device is sent data when DataProprietary is null or blank,
        // or when Data is null.
        ArgumentNullException.ThrowIfNull(response.DataProprietary, "Response.DataProprietary is null");
        ArgumentException.ThrowIfNullOrWhiteSpace(response.DataProprietary, "Response.DataProprietary is blank");
        ArgumentNullException.ThrowIfNull(response.Data, "Response.Data is null");
        return new(item.SubscriptionAccessToken, item.DeviceUUIDs, response);
    }

    /// <summary>
    /// The body appends FormatStockData, so the returned text shows exactly what was sent.
    /// </summary>
    protected override async Task<(string, string)> SendLiveData30Async(string DeviceUUID, LiveDataResponseDTO response, CancellationToken cancellationToken)
    {
        await remoteTasks.SendStockDataAsync(DeviceUUID, response, RemoteServiceDefaults.SendStockDataTimeout, cancellationToken);
        return (subject: "Stocks Sent",
                Body: "Stocks Sent to " + DeviceUUID + " \n" + FormatStockData(response));
    }



    /// <summary>
    /// Each Data pair becomes one Key:Value line, so pairs A=1 and B=2 give A:1 and B:2 on separate
    /// lines.
    /// </summary>
    private string FormatStockData(LiveDataResponseDTO response)
    {
        return string.Join("\n",
            from x in response.Data
            select x.Key + ":" + x.Value);
    }
}
