/*
 * Sends weather data to devices as one concrete job of the generic UpdateAnythingJobs base.
 * Devices that need weather are grouped by subscription access token. One weather response is
 * fetched per token and checked for required content. Each device UUID in the group is then sent
 * that response, and the send returns a short title and a detailed message listing the data.
 */
using Hangfire;
using Hangfire.Console;
using Hangfire.Server;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using ZenroRo.Elite.TotalClient.Abstractions.Data;
using ZenroRo.Elite.TotalClient.Abstractions.DeviceV2;
using ZenroRo.Elite.TotalClient.Abstractions.ElitePlus.LiveData;
using ZenroRo.Elite.TotalClient.Abstractions.NotificationV2;
using ZenroRo.Elite.TotalClient.Abstractions.RemoteServicesV2;
using ZenroRo.Elite.Jobs.Abstractions;
using ZenroRo.Core.Tools.Collections;

namespace ZenroRo.Elite.Jobs;

public class Weather : UpdateAnythingJobs<LiveDataResponseDTO, string>
{
    public Weather(ILogger<UpdateAnythingJobs<LiveDataResponseDTO, string>> logger, IDeviceServiceV2 deviceServiceV2, IRemoteServiceV2 remoteTasks, INotificationServiceV2 notifications, ILiveDataAPI liveDataAPI, IKeyedSemaphore keyedSemaphore, IOptions<BackgroundJobOptions> backgroundJobOptions) : base(logger, deviceServiceV2, remoteTasks, notifications, liveDataAPI, keyedSemaphore, backgroundJobOptions)
    {
        // JobName is taken from the class name.
        JobName = nameof(Weather);
    }
 
    /// <summary>
    /// Devices sharing an access token form one group, so weather is fetched once per token. For
    /// example, D1 and D2 on T1 and D3 on T2 give [T1: D1, D2] and [T2: D3].
    /// </summary>
    protected override async Task<TupleSubscriptionDevices[]> GetDevicesForLiveServiceData10Async(CancellationToken cancellationToken) =>
        (await deviceServiceV2.GetDevicesNeedingWeatherAsync(cancellationToken))
        .GroupBy(x => new { x.SubscriptionAccessToken }, x => x.DeviceUUID)
        .Select(x => new TupleSubscriptionDevices(x.Key.SubscriptionAccessToken, [.. x], nameof(Weather))).ToArray();

    protected override async Task<TupleSubscriptionAPIResult> GetLiveServiceData20Async(TupleSubscriptionDevices item, CancellationToken cancellationToken)
    {
        LiveDataResponseDTO response = await liveDataAPI.GetWeatherDataAsync(item.SubscriptionAccessToken);
        // A null or whitespace-only DataProprietary, or a null Data, throws instead of returning a
        // result.
        ArgumentNullException.ThrowIfNull(response.DataProprietary, "Response.DataProprietary is null");
        ArgumentException.ThrowIfNullOrWhiteSpace(response.DataProprietary, "Response.DataProprietary is blank");
        ArgumentNullException.ThrowIfNull(response.Data, "Response.Data is null");

        return new TupleSubscriptionAPIResult(item.SubscriptionAccessToken, item.DeviceUUIDs, response);
    }
    protected override async Task<(string, string)> SendLiveData30Async(string DeviceUUID, LiveDataResponseDTO response, CancellationToken cancellationToken)
    {
        await remoteTasks.SendWeatherDataAsync(DeviceUUID, response, RemoteServiceDefaults.SendWeatherDataTimeout, cancellationToken);
        // The first element is the fixed title, and the second names the device and lists the
        // data.
        return ("🌦️Weather Sent", $"🌦️Weather Sent to {DeviceUUID} \n{FormatWeatherData(response)}");
    }

    /// <summary>
    /// Each Data entry becomes one "key:value" line. For example, temp 21 and wind 5 give
    /// "temp:21\nwind:5".
    /// </summary>
    string FormatWeatherData(LiveDataResponseDTO response) =>
        string.Join("\n", response.Data.Select(x => $"{x.Key}:{x.Value}"));
}
