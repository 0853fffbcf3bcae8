/*
 * Fetches live data once per subscription and pushes it to every device listed under that
 * subscription. It runs as a three-stage background job whose stages a derived class supplies:
 * list subscriptions with their device UUIDs, fetch data for one subscription, then send that data
 * to one device. Job calls these stages in that order. Subscriptions whose fetch fails are left
 * out of the upload, and each failure goes to notifications, the logger, the job console and the
 * device logs. Uploads run in parallel up to a configured limit, with one lock per device, and the
 * time of each successful send feeds a final stats report.
 */
using ZenroRo.Core.Tools.Collections;
using ZenroRo.Elite.Jobs.Abstractions;
using ZenroRo.Elite.TotalClient.Abstractions.DeviceV2;
using ZenroRo.Elite.TotalClient.Abstractions.ElitePlus.LiveData;
using ZenroRo.Elite.TotalClient.Abstractions.NotificationV2;
using ZenroRo.Elite.TotalClient.Abstractions.RemoteServicesV2;

using Hangfire;
using Hangfire.Console;
using Hangfire.Server;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;


namespace ZenroRo.Elite.Jobs;


public abstract class UpdateAnythingJobs<LIVEDATADTO, LIVEDATA_PARM>
{
    protected readonly IKeyedSemaphore _semaphore;
    protected readonly IOptions<BackgroundJobOptions> backgroundJobOptions;
    protected readonly ILogger logger;
    protected readonly INotificationServiceV2 notifications;
    protected readonly ILiveDataAPI liveDataAPI;
    protected readonly IRemoteServiceV2 remoteTasks;
    protected readonly IDeviceServiceV2 deviceServiceV2;
    /// <summary>
    /// Prefixes the console and notification messages for failures; it stays "No Name" unless a
    /// derived class assigns it.
    /// </summary>
    protected string JobName = "No Name";


    public UpdateAnythingJobs(ILogger<UpdateAnythingJobs<LIVEDATADTO, LIVEDATA_PARM>> logger, IDeviceServiceV2 deviceServiceV2, IRemoteServiceV2 remoteTasks, INotificationServiceV2 notifications, ILiveDataAPI liveDataAPI, IKeyedSemaphore keyedSemaphore, IOptions<BackgroundJobOptions> backgroundJobOptions)
    {
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        this.notifications = notifications ?? throw new ArgumentNullException(nameof(notifications));
        this.liveDataAPI = liveDataAPI ?? throw new ArgumentNullException(nameof(liveDataAPI));
        this._semaphore = keyedSemaphore ?? throw new ArgumentNullException(nameof(keyedSemaphore));
        this.backgroundJobOptions = backgroundJobOptions ?? throw new ArgumentNullException(nameof(backgroundJobOptions));
        this.remoteTasks = remoteTasks ?? throw new ArgumentNullException(nameof(remoteTasks));
        this.deviceServiceV2 = deviceServiceV2 ?? throw new ArgumentNullException(nameof(deviceServiceV2));
    }



    /// <summary>
    /// Stage 1. The access tokens must be distinct across the returned array, because Job builds a
    /// dictionary keyed by them and a duplicate would make it throw.
    /// </summary>
    protected abstract Task<TupleSubscriptionDevices[]> GetDevicesForLiveServiceData10Async(CancellationToken cancellationToken);
    /// <summary>
    /// Stage 2. A null result counts as a failure, and only its response field is kept; the token
    /// and device UUIDs come from the input.
    /// </summary>
    protected abstract Task<TupleSubscriptionAPIResult> GetLiveServiceData20Async(TupleSubscriptionDevices SubscriptionAccessTokens, CancellationToken cancellationToken);
    /// <summary>
    /// Stage 3. On success, Job passes the second element where the failure path passes the message
    /// and the first where it passes the notes.
    /// </summary>
    protected abstract Task<(string, string)> SendLiveData30Async(string DeviceUUID, LIVEDATADTO response, CancellationToken cancellationToken);


    /// <summary>
    /// Shows only the last four characters, e.g. "abcdef12" becomes "****ef12"; null, empty or
    /// tokens of four or fewer characters become "****", so a short token is never shown whole.
    /// </summary>
    private static string MaskAccessToken(string? token)
    {
        if (string.IsNullOrEmpty(token) || token.Length <= 4)
            return "****";
        return "****" + token.Substring(token.Length - 4);
    }


    /// <summary>
    /// Calls stage 2 for one subscription at a time and reports failures instead of rethrowing
    /// them, so the returned array holds only the subscriptions that succeeded and can be shorter
    /// than the input.
    /// </summary>
    private async Task<TupleSubscriptionAPIResult[]> GetServiceDataAsync(TupleSubscriptionDevices[] SubscriptionAccessTokens, PerformContext context, CancellationToken cancellationToken)
    {
        context.WriteLine("LiveAPI Data Requests:");
        var pb1_subscriptions = context.WriteProgressBar(0, ConsoleTextColor.White);
        var results = new List<TupleSubscriptionAPIResult>();
        foreach (var subscription in SubscriptionAccessTokens.WithProgress(pb1_subscriptions))
        {
            context.WriteLine($"Sending data for {subscription.DeviceUUIDs.Length} Devices, for Subscription AccessToken '{MaskAccessToken(subscription.SubscriptionAccessToken)}'.");
            TupleSubscriptionAPIResult? response = null;
            var ex_notes = "Check your internet connection and validate you Subscriptions again.";
            var ex_msg = JobName + ":Failed to get data for subscription " + MaskAccessToken(subscription.SubscriptionAccessToken) + " 😢";
            // These defaults apply to any failure; only an HttpRequestException lowers them to
            // warning level.
            var ex_MessageTypes = MessageTypes.ErrorWithLog;
            var ex_loglevel = LogLevel.Error;
            Exception? localex = null;
            try
            {
                response = await GetLiveServiceData20Async(subscription, cancellationToken);
                if (response == null)
                {
                    // Throwing here sends a null response through the generic catch, so it is
                    // reported like any other failure.
                    throw new ArgumentNullException("Response is null");
                }
                results.Add(new TupleSubscriptionAPIResult(subscription.SubscriptionAccessToken, subscription.DeviceUUIDs, response.response));
            }
            catch (HttpRequestException ex)
            {
                ex_loglevel = LogLevel.Warning;
                ex_MessageTypes = MessageTypes.WarningWithLog;
                localex = ex;
            }
            catch (LiveDataInvalidCustomerIdException ex)
            {
                localex = ex;
            }
            catch (Exception ex)
            {
                localex = ex;
            }
            finally
            {
                // Reporting happens here only when an exception was captured, and nothing is
                // rethrown, so the loop goes on to the next subscription. The logger call uses
                // Error level even when the notification and device logs were lowered to warning.
                if (localex != null)
                {
                    await notifications.PushNotificationAsync(ex_msg, ex_MessageTypes, cancellationToken);
                    logger.LogError(localex, ex_msg);
                    context.WriteLine(ex_msg);
                    context.WriteLine(ex_notes);
                    context.WriteLine(BaseJobHelper.FormatException(localex));
                    // Each device of the failed subscription gets its own log entry.
                    foreach (var deviceuuid in subscription.DeviceUUIDs)
                    {
                        await deviceServiceV2.PushDeviceLogAsync(localex, ex_msg, ex_loglevel, deviceuuid, ex_notes, cancellationToken: cancellationToken);
                    }
                }
            }
        }
        return results.ToArray();
    }

    /// <summary>
    /// With a zero timeout, a run that cannot take the job's lock at once fails instead of waiting,
    /// and Attempts = 0 stops Hangfire from retrying failed runs.
    /// </summary>
    [DisableConcurrentExecution(0)]
    [AutomaticRetry(Attempts = 0)]
    public async Task Job(PerformContext context)
    {
        context.WriteLine("Overall " + JobName + " Job:");

        var pb1_onlinedevices = context.WriteProgressBar(0, ConsoleTextColor.White);
        // This is a concurrent queue because parallel upload bodies add to it at the same time.
        ConcurrentQueue<(string DeviceUUID, TimeSpan timeTaken)> timings = [];


        // Linked to the server shutdown token, so every stage and upload stops when the server
        // shuts down.
        var stoppingCts = CancellationTokenSource.CreateLinkedTokenSource(context.CancellationToken.ShutdownToken);
        var cancellationToken = stoppingCts.Token;


        var devices = await GetDevicesForLiveServiceData10Async(cancellationToken);

        var response = await GetServiceDataAsync(devices, context, cancellationToken);

        var responsemap = response.ToDictionary(x => x.SubscriptionAccessToken, x => x.response);

        // Keeps only subscriptions that have a response. For example, if three subscriptions are
        // listed and the second one fails, only the devices of the first and third get uploads.
        var newdevices = devices.Where(x => responsemap.ContainsKey(x.SubscriptionAccessToken)).ToArray();

        context.WriteLine($"Uploading to devices.");
        // Flattens into one item per device UUID and subscription. A UUID listed under two
        // subscriptions becomes two items, which the device lock then runs one after the other.
        await Parallel.ForEachAsync(newdevices.SelectMany(x => x.DeviceUUIDs.Select(y => new { DeviceUUID = y, x.SubscriptionAccessToken })).ToArray().WithProgress(pb1_onlinedevices), new ParallelOptions { CancellationToken = cancellationToken, MaxDegreeOfParallelism = backgroundJobOptions.Value.MaxConcurrentThreads }, async (device, token) =>
        {
            try
            {
                var dataToSend = responsemap[device.SubscriptionAccessToken];
                // The inner catch absorbs every send failure, so the outer TimeoutException
                // handler only sees exceptions that escape the lookup or the lock acquisition.
                using var l = _semaphore.Lock(device.DeviceUUID, TimeSpan.FromMilliseconds(35000));//Alllow only a single instance of this routine to exist, in relation to the deviceId specified.

                try
                {
                    // Only successful sends are timed, so failed devices are missing from the
                    // final stats.
                    DateTime startTime = DateTime.UtcNow;
                    var (logMsg, _logType) = await SendLiveData30Async(device.DeviceUUID, dataToSend, token);
                    TimeSpan diff = DateTime.UtcNow - startTime;
                    timings.Enqueue((device.DeviceUUID, diff));
                    await deviceServiceV2.PushDeviceLogAsync(null, _logType, LogLevel.Information, device.DeviceUUID, logMsg, cancellationToken: token);
                }
                catch (Exception ex)
                {
                    var msg = JobName + ": Failed to send data to device " + device.DeviceUUID;
                    var notes = msg;

                    await notifications.PushNotificationAsync(msg, MessageTypes.WarningWithLog, cancellationToken);
                    context.WriteLine(msg);
                    await deviceServiceV2.PushDeviceLogAsync(ex, msg, LogLevel.Warning, device.DeviceUUID, notes, logger: logger, cancellationToken: token);

                }

            }
            catch (TimeoutException ex)
            {
                var msg = JobName + ":TimeoutException Failed to send data to device " + device.DeviceUUID;
                var notes = msg;

                context.WriteLine(msg);
                await deviceServiceV2.PushDeviceLogAsync(ex, msg, LogLevel.Warning, device.DeviceUUID, notes, logger: logger, cancellationToken: token);

            }
        });


        // Writes stats only for devices whose send succeeded.
        await BaseJobHelper.WritePerformanceStats(context, timings.Select(x => (x.DeviceUUID, x.timeTaken.TotalMilliseconds)).ToArray());

    }

    /// <summary>
    /// Pairs one subscription token with its device UUIDs and the stage-specific parameter.
    /// </summary>
    protected record TupleSubscriptionDevices(string SubscriptionAccessToken, string[] DeviceUUIDs, LIVEDATA_PARM parm);
    protected record TupleSubscriptionAPIResult(string SubscriptionAccessToken, string[] DeviceUUIDs, LIVEDATADTO response);
}
