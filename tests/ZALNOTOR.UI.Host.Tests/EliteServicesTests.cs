using Bunit;
using Microsoft.Extensions.Logging;
using ZenroRo.Elite.TotalClient.Abstractions.SubscriptionsV2;
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Security.Cryptography;
using Microsoft.Extensions.DependencyInjection;
using ZenroRo.Elite.TotalClient.Abstractions.CommonV2;
using ZenroRo.Elite.TotalClient.Abstractions.DeviceV2;
using ZenroRo.Elite.TotalClient.Abstractions.ElitePlus.LiveData;
using ZenroRo.Elite.TotalClient.Abstractions.GroupsV2;
using ZenroRo.Elite.TotalClient.Abstractions.Networks;

namespace ZALNOTOR.UI.Host.Tests;

/// <summary>
/// The ECM services as the host wires them: devices, groups and network ranges with their change
/// events, display software packages and the ElitePlus live-data feed (the stand-in feed,
/// stubs/ElitePlusFeed, started by test.sh).
/// </summary>
[Collection("ECM host")]
public class EliteServicesTests(EcmHostFactory factory)
{
    [Fact]
    public async Task Groups_devices_and_network_ranges_are_added_changed_and_removed_with_their_change_events()
    {
        var groups = factory.Services.GetRequiredService<IDeviceGroupServiceV2>();
        var devices = factory.Services.GetRequiredService<IDeviceServiceV2>();
        var ranges = factory.Services.GetRequiredService<INetworkRangeServiceV2>();
        var events = new ConcurrentQueue<(string, CrudOperations)>();
        groups.DeviceGroupChanged += (_, e) => { foreach (var x in e) events.Enqueue((x.DeviceGroupUUID, x.Operations)); return Task.CompletedTask; };
        devices.DevicesChanged += (_, e) => { foreach (var x in e) events.Enqueue((x.DisplayDeviceUUID, x.Operations)); return Task.CompletedTask; };
        ranges.NetworkRangesChanged += (_, e) => { foreach (var x in e) events.Enqueue((x.NetworkRangeUUID, x.Operations)); return Task.CompletedTask; };

        var group = await groups.CreateDeviceGroupAsync(g => { g.DeviceGroupName = "Lobby"; g.DeviceGroupCode = "L1"; });
        await groups.UpdateDeviceGroupAsync(group.DeviceGroupUUID, g => g.DeviceGroupName = "Lobby west");
        var device = await devices.CreateDeviceAsync(d =>
        {
            d.DeviceName = "Lift 1";
            d.DeviceCode = "L1-1";
            d.DeviceNotes = "";
            d.DeviceGroupUUID = group.DeviceGroupUUID;
            d.ENet = n => { n.IPAddress = "10.0.0.9"; n.Port = 5122; };
        });
        var renamed = await devices.UpdateDeviceAsync(device.DeviceUUID, d => d.DeviceName = "Lift one");
        var range = await ranges.CreateNetworkRangeAsync(r =>
        {
            r.NetworkRangeName = "Floor 1";
            r.NetworkRangeCode = "F1";
            r.NetworkRangeNotes = "";
            r.IPAddressStartScan = "10.0.0.1";
            r.IPAddressEndScan = "10.0.0.20";
            r.UseDefaultPorts = true;
            r.ScanPorts = [];
        });
        await ranges.UpdateNetworkRangeAsync(range.NetworkRangeUUID, r => r.IPAddressEndScan = "10.0.0.30");
        var widened = await ranges.GetNetworkRangeAsync(range.NetworkRangeUUID);
        await devices.RemoveDevicesAsync([device.DeviceUUID]);
        await groups.RemoveDeviceGroupsAsync([group.DeviceGroupUUID]);
        await ranges.RemoveNetworkRangesAsync([range.NetworkRangeUUID]);

        // One event for each add, change and removal (the services name a change Create or Update
        // alike), passed on at most once a second.
        string[] changed = [group.DeviceGroupUUID, device.DeviceUUID, range.NetworkRangeUUID];
        for (var wait = 0; changed.Any(uuid => events.Count(e => e.Item1 == uuid) < 3) && wait < 50; wait++)
            await Task.Delay(200);
        Assert.All(changed, uuid => Assert.Equal([false, false, true], events.Where(e => e.Item1 == uuid).Select(e => e.Item2 == CrudOperations.Delete)));
        Assert.Equal("Lift one", renamed.DeviceName);
        Assert.Equal("10.0.0.30", widened.IPAddressEndScan);
        Assert.DoesNotContain(await devices.GetDevicesAsync(), d => d.DeviceUUID == device.DeviceUUID);
    }

    [Fact]
    public async Task The_built_in_package_passes_the_signature_check_and_a_changed_copy_fails()
    {
        var versions = factory.Services.GetRequiredService<IDeviceVersionServiceV2>();
        using var package = new MemoryStream();
        await (await versions.GetTargetVersionStreamAsync(default)).CopyToAsync(package);
        using var changed = new MemoryStream(package.ToArray());
        using (var zip = new ZipArchive(changed, ZipArchiveMode.Update, leaveOpen: true))
        {
            var program = zip.Entries.Single(e => !e.Name.EndsWith(".signature"));
            using var stream = program.Open();
            stream.WriteByte((byte)'X');
        }

        package.Position = changed.Position = 0;
        Assert.EndsWith(".cmd", await versions.ValidateEEPStreamAsync(package, default));
        await Assert.ThrowsAsync<CryptographicException>(() => versions.ValidateEEPStreamAsync(changed, default));
    }

    [Fact]
    public async Task The_version_list_tells_a_current_version_from_one_that_must_be_updated()
    {
        using var scope = factory.Services.CreateScope();
        var versions = scope.ServiceProvider.GetRequiredService<ZALNOTOR.UI.Components.Information.IVersionCheckingService>();

        var current = await versions.CheckVersionAsync(new Version(1, 0, 0, 0));
        var old = await versions.CheckVersionAsync(new Version(0, 5, 0, 0));

        Assert.Equal(ZALNOTOR.UI.Components.Information.IVersionCheckingService.VersionCheckResult.Good, current.VersionCheckResult);
        Assert.Equal(ZALNOTOR.UI.Components.Information.IVersionCheckingService.VersionCheckResult.UpdateRequired, old.VersionCheckResult);
    }

    [Fact]
    public async Task The_feed_answers_the_features_a_token_unlocks_and_refuses_the_rest()
    {
        var feed = factory.Services.GetRequiredService<ILiveDataAPI>();

        var weather = await feed.GetWeatherDataAsync("DEMO-WEATHER");
        var news = await feed.GetNewsDataAsync("DEMO-ALL-FEEDS", default);

        Assert.Equal("Berlin", weather.Data["City"]);
        Assert.Equal("Stand-in News", news.FeedSource);
        Assert.Equal(2, news.NewsItems!.Length);
        await Assert.ThrowsAsync<LiveDataInvalidCustomerIdException>(() => feed.GetStockDataAsync("DEMO-WEATHER"));
        await Assert.ThrowsAsync<LiveDataInvalidCustomerIdException>(() => feed.GetWeatherDataAsync("NOT-A-CUSTOMER"));
    }

    [Fact]
    public async Task An_ElitePlus_customer_is_added_changed_made_the_default_and_removed()
    {
        using var scope = factory.Services.CreateScope();
        var subscriptions = scope.ServiceProvider.GetRequiredService<ISubscriptionServiceV2>();
        var firstDefault = await subscriptions.GetDefaultSubscriptionOrDefaultAsync();

        var added = await subscriptions.CreateSubscriptionAsync(s => { s.SubscriptionName = "Hotel"; s.SubscriptionCode = "HTL"; s.SubscriptionNotes = ""; s.SubscriptionAccessToken = "DEMO-WEATHER"; s.SubscriptionFeatures = (ZenroRo.Core.Tools.Collections.ValueList<string>)new[] { SubscriptionFeatures.Weather }; });
        var renamed = await subscriptions.UpdateSubscriptionAsync(added.SubscriptionUUID, s => s.SubscriptionName = "Hotel Berlin");
        await subscriptions.UpdateSubscriptionAsync(added.SubscriptionUUID, s => s.SubscriptionIsDefault = true);
        var newDefault = await subscriptions.GetDefaultSubscriptionOrDefaultAsync();
        var oldDefault = await subscriptions.GetSubscriptionAsync(firstDefault.SubscriptionUUID);
        await subscriptions.UpdateSubscriptionAsync(firstDefault.SubscriptionUUID, s => s.SubscriptionIsDefault = true);
        await subscriptions.RemoveSubscriptionsAsync([added.SubscriptionUUID]);

        Assert.Equal("Hotel Berlin", renamed.SubscriptionName);
        Assert.Equal(added.SubscriptionUUID, newDefault.SubscriptionUUID);
        Assert.False(oldDefault.SubscriptionIsDefault);
        Assert.DoesNotContain(await subscriptions.GetSubscriptionsAsync(), s => s.SubscriptionUUID == added.SubscriptionUUID);
    }

    [Fact]
    public async Task A_customer_deleted_on_its_details_page_is_removed_and_the_page_returns_to_the_customer_list()
    {
        using var scope = factory.Services.CreateScope();
        var subscriptions = scope.ServiceProvider.GetRequiredService<ISubscriptionServiceV2>();
        var added = await subscriptions.CreateSubscriptionAsync(s => { s.SubscriptionName = "Lobby"; s.SubscriptionCode = "LBY"; s.SubscriptionNotes = ""; s.SubscriptionAccessToken = "DEMO-WEATHER"; s.SubscriptionFeatures = (ZenroRo.Core.Tools.Collections.ValueList<string>)new[] { SubscriptionFeatures.Weather }; });
        using var context = new BunitContext();

        var details = QuickSetupWizardTests.RenderAsAdmin<ZALNOTOR.UI.Components.Components.ElitePlus.SubscriptionDetailsComponent>(context, scope.ServiceProvider, p => p.Add(c => c.SubscriptionUUID, added.SubscriptionUUID));
        details.WaitForAssertion(() => details.FindAll("fluent-button").First(b => b.TextContent.Trim() == "Delete").Click(), TimeSpan.FromSeconds(10));
        details.WaitForAssertion(() => details.FindAll("fluent-dialog:not([hidden]) fluent-button").First(b => b.TextContent.Trim() == "OK").Click(), TimeSpan.FromSeconds(10));

        var navigation = context.Services.GetRequiredService<Microsoft.AspNetCore.Components.NavigationManager>();
        details.WaitForAssertion(() => Assert.EndsWith("/ECM/EPlusSubs/List", navigation.Uri), TimeSpan.FromSeconds(10));
        Assert.DoesNotContain(await subscriptions.GetSubscriptionsAsync(), s => s.SubscriptionUUID == added.SubscriptionUUID);
    }

    [Fact]
    public async Task Notifications_logs_and_job_statistics_are_read_back_as_their_screens_list_them()
    {
        using var scope = factory.Services.CreateScope();
        var notifications = scope.ServiceProvider.GetRequiredService<ZenroRo.Elite.TotalClient.Abstractions.NotificationV2.INotificationServiceV2>();
        var logs = scope.ServiceProvider.GetRequiredService<ZenroRo.Elite.TotalClient.Abstractions.LoggingV2.ILogViewerServiceV2>();
        var marker = Guid.NewGuid().ToString("N");

        await notifications.PushNotificationAsync("Display check " + marker, ZenroRo.Elite.TotalClient.Abstractions.NotificationV2.MessageTypes.Warning);
        var logger = scope.ServiceProvider.GetRequiredService<Microsoft.Extensions.Logging.ILogger<EliteServicesTests>>();
        logger.LogWarning("Log line {Marker}", marker);
        logger.LogError("Log line {Marker}", marker);
        logger.LogInformation("Another line");
        var listed = await notifications.GetAllNotificationsAsync();
        var found = await logs.GetLogsOrderedByWhenDescendingAsync(0, 100, l => l.LogMessage.Contains(marker));
        var errors = await logs.GetLogsOrderedByWhenDescendingAsync(0, 100, l => l.LogMessage.Contains(marker) && l.LogLevel == Microsoft.Extensions.Logging.LogLevel.Error);
        var stats = scope.ServiceProvider.GetRequiredService<ZenroRo.Elite.Jobs.Abstractions.IBackgroundJobStatsService>().GetBackgroundJobStats();

        Assert.Contains(listed, n => n.NotificationMessage.Contains(marker) && n.NotificationType == ZenroRo.Elite.TotalClient.Abstractions.NotificationV2.MessageTypes.Warning);
        // The log keeps its entries, not only the newest one.
        Assert.Equal([LogLevel.Warning, LogLevel.Error], found.Select(l => l.LogLevel).Order());
        Assert.Single(errors);
        Assert.Equal(9, stats.Recurring);
        Assert.True(stats.Servers >= 1);
    }
}
