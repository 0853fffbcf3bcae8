using System.Net;
using Hangfire;
using Hangfire.Storage;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using ZenroRo.Elite.TotalClient.Abstractions.DeviceV2;
using ZenroRo.Elite.TotalClient.Abstractions.RemoteServicesV2;
using ZenroRo.Elite.TotalClient.Abstractions.SubscriptionsV2;

namespace ZALNOTOR.UI.Host.Tests;

/// <summary>
/// The recurring Hangfire jobs as the host schedules them, run against the stand-in display device
/// and the stand-in ElitePlus feed (both started by test.sh).
/// </summary>
[Collection("ECM host")]
public class BackgroundJobTests(EcmHostFactory factory)
{
    [Fact]
    public async Task Every_enabled_job_is_scheduled_with_its_cron_and_the_dashboards_need_a_sign_in()
    {
        var options = factory.Services.GetRequiredService<IConfiguration>().GetSection("ScheduleJobOptions");
        var ids = new Dictionary<string, string>
        {
            ["Weather"] = "weather", ["Stocks"] = "stocks", ["News"] = "news", ["OnlineChecker"] = "update-online-checker",
            ["UpdateDateTime"] = "update-datetime-set", ["RestartHW"] = "restart-display-hardware", ["RestartSW"] = "restart-display-software",
            ["ImportDesigns"] = "import-design-collections-From-Devices", ["ScreenShots"] = "screen-shots",
        };
        using var client = factory.CreateClient(new() { AllowAutoRedirect = false });

        using var connection = JobStorage.Current.GetConnection();
        var scheduled = connection.GetRecurringJobs().ToDictionary(j => j.Id, j => j.Cron);
        var monitor = await client.GetAsync("/backgroundjobmonitor");
        var admin = await client.GetAsync("/backgroundjobadmin");

        Assert.Equal(ids.Where(x => options.GetValue<bool>($"{x.Key}:enabled")).ToDictionary(x => x.Value, x => options[$"{x.Key}:cron"]), scheduled);
        Assert.Contains(monitor.StatusCode, new[] { HttpStatusCode.Unauthorized, HttpStatusCode.Found });
        Assert.Contains(admin.StatusCode, new[] { HttpStatusCode.Unauthorized, HttpStatusCode.Found });
    }

    [Fact]
    public async Task Triggered_jobs_bring_the_stand_in_online_send_it_weather_set_its_clock_and_take_its_screenshot()
    {
        var devices = factory.Services.GetRequiredService<IDeviceServiceV2>();
        var (device, _) = await DisplayDeviceTests.RegisterStandInAsync(factory.Services);
        var subscription = await factory.Services.GetRequiredService<ISubscriptionServiceV2>().CreateSubscriptionAsync(s =>
        {
            s.SubscriptionName = "Weather customer";
            s.SubscriptionCode = "W1";
            s.SubscriptionNotes = "";
            s.SubscriptionAccessToken = "DEMO-WEATHER";
            s.SubscriptionFeatures = (ZenroRo.Core.Tools.Collections.ValueList<string>)new[] { "Weather" };
        });
        await devices.UpdateDeviceAsync(device, d => d.SubscriptionUUID = subscription.SubscriptionUUID);
        await factory.Services.GetRequiredService<IDeviceAdvancedServiceV2>().PushDeviceStatusAsync(device, DeviceStatusV2.Offline);
        var screenshots = (await devices.GetDeviceAsync(device)).DeviceScreenShotUUIDs.ToArray();
        var standIn = Environment.GetEnvironmentVariable("ELITE_DEVICE_ROOT") ?? "/srv/elite-device";
        var liveData = Path.Combine(standIn, "livedata.log");
        var clock = Path.Combine(standIn, "device.json");
        var sentBefore = File.Exists(liveData) ? File.ReadAllText(liveData).Length : 0;

        RecurringJob.TriggerJob("update-online-checker");
        var online = await WaitForAsync(async () => (await devices.GetDeviceAsync(device)).DeviceStatus == DeviceStatusV2.Online);
        RecurringJob.TriggerJob("weather");
        var weatherSent = await WaitForAsync(() => Task.FromResult(File.Exists(liveData) && File.ReadAllText(liveData)[sentBefore..].Contains("line 2: ^City^Berlin")));
        // The stand-in's clock runs an hour fast until the date/time job sets it.
        var state = File.Exists(clock) ? System.Text.Json.Nodes.JsonNode.Parse(File.ReadAllText(clock))! : new System.Text.Json.Nodes.JsonObject();
        state["ClockOffsetSeconds"] = 3600;
        File.WriteAllText(clock, state.ToJsonString());
        RecurringJob.TriggerJob("update-datetime-set");
        var clockSet = await WaitForAsync(() => Task.FromResult(Math.Abs((double)System.Text.Json.Nodes.JsonNode.Parse(File.ReadAllText(clock))!["ClockOffsetSeconds"]!) < 30));
        RecurringJob.TriggerJob("screen-shots");
        var screenshotTaken = await WaitForAsync(async () => !(await devices.GetDeviceAsync(device)).DeviceScreenShotUUIDs.SequenceEqual(screenshots));

        Assert.True(online);
        Assert.True(weatherSent);
        Assert.True(clockSet);
        Assert.True(screenshotTaken);
    }

    private static async Task<bool> WaitForAsync(Func<Task<bool>> condition)
    {
        for (var wait = 0; wait < 120; wait++)
        {
            if (await condition()) return true;
            await Task.Delay(500);
        }
        return false;
    }
}
