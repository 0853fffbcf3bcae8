/*
 * Asks every online device running a supported version for a new screenshot. It fills the three
 * overridable steps of UpdateAnythingJobs: the device list, a pass-through result with no
 * live-data call, and a per-device request whose subject and body text are returned.
 */
using ZenroRo.Core.Tools.Collections;

using ZenroRo.Elite.Jobs.Abstractions;

using ZenroRo.Elite.TotalClient.Abstractions.DeviceV2;
using ZenroRo.Elite.TotalClient.Abstractions.RemoteServicesV2;
using ZenroRo.Elite.TotalClient.Abstractions.NotificationV2;
using ZenroRo.Elite.TotalClient.Abstractions.ElitePlus.LiveData;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace ZenroRo.Elite.Jobs;

public class ScreenShots
    : UpdateAnythingJobs<string, string>
{
    public ScreenShots(ILogger<UpdateAnythingJobs<string, string>> logger, IDeviceServiceV2 deviceServiceV2, IRemoteServiceV2 remoteTasks, INotificationServiceV2 notifications, ILiveDataAPI liveDataAPI, IKeyedSemaphore keyedSemaphore, IOptions<BackgroundJobOptions> backgroundJobOptions)
        : base(logger, deviceServiceV2, remoteTasks, notifications, liveDataAPI, keyedSemaphore, backgroundJobOptions)
    {
        JobName = "screen-shots";
    }

    /// <summary>
    /// All devices go into one entry with an empty access token and an empty third value, because
    /// no subscription is involved.
    /// </summary>
    protected override async Task<TupleSubscriptionDevices[]> GetDevicesForLiveServiceData10Async(CancellationToken cancellationToken)
    {
        var devices = (await deviceServiceV2.GetDevicesAsync(cancellationToken)).Where(x => x.DeviceStatus == DeviceStatusV2.Online && x.IsUnsupportedVersion is false).ToArray();
        return
        [
            new(
                string.Empty,
                [.. from dev in devices select dev.DeviceUUID],
                string.Empty)
        ];
    }

    /// <summary>
    /// No remote data is fetched here; the token and device ids are passed on with an empty string
    /// as the response.
    /// </summary>
    protected override Task<TupleSubscriptionAPIResult> GetLiveServiceData20Async(TupleSubscriptionDevices SubscriptionAccessTokens, CancellationToken cancellationToken)
    {
        return Task.FromResult<TupleSubscriptionAPIResult>
        (new(
            SubscriptionAccessTokens.SubscriptionAccessToken,
            SubscriptionAccessTokens.DeviceUUIDs,
            string.Empty));
    }

    /// <summary>
    /// The response argument is unused, and the returned body names the device and the design
    /// collection reported by the screenshot result.
    /// </summary>
    protected override async Task<(string, string)> SendLiveData30Async(string DeviceUUID, string response, CancellationToken cancellationToken)
    {
        var x = await remoteTasks.AquireNewScreenShotAsync(DeviceUUID, RemoteServiceDefaults.AquireNewScreenShotTimeout, cancellationToken);

        return (subject: "Aquired New ScreenShot",
                Body: "Screen Shot take from " + DeviceUUID + " and collection: " + x.DesignCollectionUUID);
    }
}
