using ZenroRo.Elite.TotalClient.Abstractions.ENETv2;
using Microsoft.Extensions.DependencyInjection;
using ZenroRo.Elite.TotalClient.Abstractions.DeviceV2;
using ZenroRo.Elite.TotalClient.Abstractions.RemoteServicesV2;
using ZenroRo.Elite.TotalClient.Abstractions.ScannerV2;
using ZenroRo.Core.Tools.Collections;
using ZenroRo.NetworkDiscovery.Abstractions;
using System.Text.Json;
using ZenroRo.Elite.TotalClient.Abstractions.GroupsV2;
using ZenroRo.Elite.TotalClient.Abstractions.CommonV2;
using Bunit;
using ZALNOTOR.UI.Components.Components.Devices;
using ZALNOTOR.UI.Components.Components.Misc.BatchJob;

namespace ZALNOTOR.UI.Host.Tests;

/// <summary>
/// The display jobs through <see cref="IRemoteServiceV2"/> as the host wires it, against the stand-in
/// display device (stubs/EliteDevice, started by test.sh at ELITE_DEVICE_ADDRESS:ELITE_DEVICE_PORT).
/// </summary>
[Collection("ECM host")]
public class DisplayDeviceTests : IDisposable
{
    private readonly BunitContext context = new();

    public void Dispose() => context.Dispose();

    /// <summary>The stand-in's own record of its state (stubs/EliteDevice/DeviceState.cs).</summary>
    private static JsonElement StandInState() => JsonDocument.Parse(File.ReadAllText(Path.Combine(
        Environment.GetEnvironmentVariable("ELITE_DEVICE_ROOT") ?? "/srv/elite-device", "device.json"))).RootElement;

    private static readonly TimeSpan Timeout = TimeSpan.FromMinutes(2);
    private readonly EcmHostFactory factory;

    public DisplayDeviceTests(EcmHostFactory factory) => this.factory = factory;

    internal static string Address => Environment.GetEnvironmentVariable("ELITE_DEVICE_ADDRESS") ?? "127.0.0.1";
    internal static ushort Port => ushort.Parse(Environment.GetEnvironmentVariable("ELITE_DEVICE_PORT") ?? "5120");

    /// <summary>The stand-in display, registered by a scan job over its address and port, as the scan screens do.</summary>
    internal static async Task<(string Device, GetScanJobDetailsResponseDTO Found)> RegisterStandInAsync(IServiceProvider services)
    {
        var scanner = services.GetRequiredService<IScanningServiceV2>();
        var job = await scanner.CreateScanJobAsync("stand-in", "", [new CreateScanJobRequestItemDTO((ValueList<string>)new[] { Address }, (ValueList<ushort>)new[] { Port })]);
        await scanner.StartScanJobAsync(job.ScanJobUUID);
        for (var wait = 0; (await scanner.GetScanJobHistoryAsync(job.ScanJobUUID)).FinishedUTC is null && wait < 120; wait++)
            await Task.Delay(500);
        var found = Assert.Single(await scanner.GetScanJobDetailsAsync(job.ScanJobUUID));
        return (found.NewDeviceUUIDs.Concat(found.ExistingDeviceUUIDs).Single(), found);
    }

    [Fact]
    public async Task A_display_found_by_a_scan_job_answers_pings_time_zones_screenshots_and_a_software_restart()
    {
        var remote = factory.Services.GetRequiredService<IRemoteServiceV2>();
        var devices = factory.Services.GetRequiredService<IDeviceServiceV2>();
        // A display the ECM does not know yet.
        await devices.RemoveDevicesAsync((await devices.GetDevicesAsync()).Select(d => d.DeviceUUID).ToArray());
        var (device, found) = await RegisterStandInAsync(factory.Services);

        var registered = await devices.GetDeviceAsync(device);
        var ping = await remote.PingDeviceAsync(device, Timeout);
        await remote.SetTimeZoneAsync(device, "Tokyo Standard Time", Timeout);
        var zone = await remote.GetTimeZoneAsync(device, Timeout);
        await remote.SetTimeZoneAsync(device, "W. Europe Standard Time", Timeout);
        var screenshot = await remote.AquireNewScreenShotAsync(device, Timeout);
        var restart = await remote.RestartSoftwareAsync(device, Timeout);
        var pingAfterRestart = await remote.PingDeviceAsync(device, Timeout);

        Assert.Equal([Port], found.SSHPorts);
        // Registering reads the display's details, so the remote calls take it as supported.
        Assert.Equal("1.8.0.24", registered.ProductVersion);
        Assert.False(registered.IsUnsupportedVersion);
        Assert.True(ping.Success, ping.Exception?.Message);
        Assert.Equal("Tokyo Standard Time", zone.Id);
        Assert.Equal("image/png", screenshot.ContentType);
        using var served = await factory.CreateClient().GetAsync($"/api/display/device/screenshot/{screenshot.DeviceScreenShotUUID}");
        Assert.Equal("image/png", served.Content.Headers.ContentType?.MediaType);
        Assert.True((await served.Content.ReadAsByteArrayAsync()).Length > 0);
        Assert.True(restart.Success, restart.Exception?.Message);
        Assert.True(pingAfterRestart.Success, pingAfterRestart.Exception?.Message);
    }

    [Fact]
    public async Task The_stand_in_announcement_is_discovered_and_importing_it_makes_an_ENET_and_finds_its_display()
    {
        var discovery = factory.Services.GetRequiredService<INetworkDiscoveryService>();
        DiscoveryDTO? found = null;
        // The stand-in announces itself every 5 seconds.
        for (var wait = 0; found is null && wait < 30; wait++)
        {
            await Task.Delay(500);
            found = (await discovery.GetDiscoveredAsync(default)).FirstOrDefault(x => x.MACAddress == "020000E11701");
        }

        Assert.NotNull(found);
        Assert.Equal(Address, found.IPv4Address);
        Assert.Equal("StandIn", found.Identity);

        // As the discovery list's Import button does: an ENET for the announcement, then a scan of
        // its address on the default ports.
        var enets = factory.Services.GetRequiredService<IENETServiceV2>();
        var scanner = factory.Services.GetRequiredService<IScanningServiceV2>();
        var job = await enets.CreateOrUpdateFromDiscoveryAndScanAsync((ValueList<string>)new[] { found.MACAddress! });
        for (var wait = 0; (await scanner.GetScanJobHistoryAsync(job.ScanJobUUID)).FinishedUTC is null && wait < 120; wait++)
            await Task.Delay(500);

        var enet = await enets.GetENETByIPAsync(Address);
        Assert.Equal("DISCOVERY|020000E11701", enet.ENETOwner);
        Assert.Equal([Port], Assert.Single(await scanner.GetScanJobDetailsAsync(job.ScanJobUUID)).SSHPorts);
    }

    [Fact]
    public async Task The_display_is_updated_with_the_signed_package_then_the_display_reboots_locates_and_turns()
    {
        var remote = factory.Services.GetRequiredService<IRemoteServiceV2>();
        var versions = factory.Services.GetRequiredService<IDeviceVersionServiceV2>();
        var (device, _) = await RegisterStandInAsync(factory.Services);
        await factory.Services.GetRequiredService<IDeviceAdvancedServiceV2>().PushDeviceStatusAsync(device, DeviceStatusV2.Online);

        var update = await remote.UpdateDeviceSoftwareFromStreamAsync(device, await versions.GetTargetVersionStreamAsync(), _ => Task.CompletedTask, Timeout);
        Assert.True(update.Success, update.Exception?.Message);
        Assert.Equal(versions.GetTargetVersion().ToString(), (await factory.Services.GetRequiredService<IDeviceServiceV2>().GetDeviceAsync(device)).ProductVersion);

        await remote.ShowEliteIdentityOverlayAsync(device, TimeSpan.FromMinutes(5), Timeout);
        // The display keeps the code the device shows.
        var locator = (await factory.Services.GetRequiredService<IDeviceServiceV2>().GetDeviceAsync(device)).LastLocatorCode;
        Assert.Equal("CE " + locator?.ToString("##-###"), StandInState().GetProperty("Locator").GetString());
        await remote.ClearEliteIdentityOverlayAsync(device, Timeout);
        Assert.Equal("", StandInState().GetProperty("Locator").GetString());
        Assert.Null((await factory.Services.GetRequiredService<IDeviceServiceV2>().GetDeviceAsync(device)).LastLocatorCode);

        var portrait = await remote.SetDeviceRotation(device, Orientations.Portait, _ => Task.CompletedTask, Timeout);
        var state = StandInState();
        Assert.True(portrait.Success, portrait.Exception?.Message);
        Assert.True(state.GetProperty("Height").GetInt32() > state.GetProperty("Width").GetInt32());
        var landscape = await remote.SetDeviceRotation(device, Orientations.Landscape, _ => Task.CompletedTask, Timeout);
        Assert.True(landscape.Success, landscape.Exception?.Message);

        var reboot = await remote.RebootHardwareSystemAsync(device, Timeout);
        Assert.True(reboot.Success, reboot.Exception?.Message);
    }

    [Fact]
    public async Task The_display_detail_syncs_the_stand_in_clock_and_takes_a_new_screenshot()
    {
        var (device, _) = await RegisterStandInAsync(factory.Services);
        using var scope = factory.Services.CreateScope();
        var devices = scope.ServiceProvider.GetRequiredService<IDeviceServiceV2>();
        async Task<int> Logged(string start) => (await devices.GetDeviceLogsAsync(device)).Count(l => l.LogMessage.Contains(start));
        var screenshots = await Logged("New Screenshot Acquired");

        var detail = QuickSetupWizardTests.RenderAsAdmin<DisplayDeviceDetail>(context, scope.ServiceProvider, p => p.Add(d => d.DeviceUUID, device));
        detail.WaitForAssertion(() => Assert.Contains("Sync Time", detail.Markup), TimeSpan.FromSeconds(30));
        detail.FindAll("fluent-button").First(b => b.TextContent.Trim() == "Sync Time").Click();
        detail.FindAll("fluent-button").First(b => b.TextContent.Trim() == "Refresh Screenshot").Click();

        for (var wait = 0; wait < 60 && (await Logged("Device time is") == 0 || await Logged("New Screenshot Acquired") == screenshots); wait++)
            await Task.Delay(500);
        Assert.NotEqual(0, await Logged("Device time is"));
        Assert.True(await Logged("New Screenshot Acquired") > screenshots);
    }

    [Fact]
    public void A_batch_run_marks_an_item_that_finishes_completed_and_one_that_throws_as_an_error_each_with_its_times()
    {
        BatchJobModel done = new() { UUID = "done" }, fails = new() { UUID = "fails" };
        using var scope = factory.Services.CreateScope();
        // As the update hardware page hands the runner its items and its per-item update.
        var runner = QuickSetupWizardTests.RenderAsAdmin<BatchJobRunner<BatchJobModel>>(context, scope.ServiceProvider, p => p
            .Add(r => r.UUIDs, ["done", "fails"])
            .Add(r => r.GetDataFunc, (previous, _) => Task.FromResult(previous.Count > 0 ? previous : (ValueList<BatchJobModel>)new[] { done, fails }))
            .Add(r => r.DoBatchJobFuncSingle, async (item, _, _) => { await Task.Delay(50); if (item == fails) throw new InvalidOperationException("Patch file is invalid"); })
            .Add(r => r.NameColumn, item => name => name.AddContent(0, item.UUID))
            .Add(r => r.GridSortFunc, Microsoft.FluentUI.AspNetCore.Components.GridSort<BatchJobModel>.ByAscending(x => x.UUID))
            .Add(r => r.Policy, "Maintenance and Troubleshooting")
            .Add(r => r.Title, "Device Update"));

        // Start runs the rows loaded so far, so both items' rows come first.
        runner.WaitForAssertion(() => Assert.Contains(runner.FindAll("tr"), r => r.TextContent.Contains("fails")), TimeSpan.FromSeconds(20));
        runner.FindAll("fluent-button").First(b => b.TextContent.Trim() == "Start").Click();

        runner.WaitForAssertion(() => Assert.Equal((BatchJobStatus.Completed, BatchJobStatus.Error), (done.BatchJobStatus, fails.BatchJobStatus)), TimeSpan.FromSeconds(20));
        Assert.All([done, fails], item => Assert.True(item.StartedAt <= item.CompletedAt));
        Assert.IsType<InvalidOperationException>(fails.Exception);
    }

    [Fact]
    public async Task A_group_is_created_renamed_and_deleted_through_its_dialog()
    {
        using var scope = factory.Services.CreateScope();
        var groups = scope.ServiceProvider.GetRequiredService<IDeviceGroupServiceV2>();
        // The list's dialogs on bUnit's dialog service, as the host registers the factory.
        context.Services.AddScoped<ZALNOTOR.UI.Components.Components.Devices.Dialogs.IDeviceGroupDialogFactory>(bunit =>
            new ZALNOTOR.UI.Components.Components.Devices.Dialogs.DeviceGroupDialogFactory(groups, bunit.GetRequiredService<Microsoft.FluentUI.AspNetCore.Components.IDialogService>()));
        var list = QuickSetupWizardTests.RenderAsAdmin<DeviceGroupsList>(context, scope.ServiceProvider);
        void Press(string text, string within = "") => list.WaitForAssertion(() => list.FindAll(within + " fluent-button").First(b => b.TextContent.Trim() == text).Click(), TimeSpan.FromSeconds(10));
        const string Dialog = "fluent-dialog:not([hidden])";
        void Select(string name) => list.WaitForAssertion(() => list.FindAll("tr").Single(r => r.TextContent.Contains(name)).Click(), TimeSpan.FromSeconds(10));
        async Task<DeviceGroupDTOV2?> Group(string code) => (await groups.GetDeviceGroupsAsync()).SingleOrDefault(g => g.DeviceGroupCode == code);

        Press("Create");
        list.WaitForAssertion(() => list.FindAll(Dialog + " fluent-text-field")[0].Change("Dialog Group"), TimeSpan.FromSeconds(10));
        list.FindAll(Dialog + " fluent-text-field")[1].Change("DLG");
        Press("Add", Dialog);
        for (var wait = 0; await Group("DLG") is null && wait < 20; wait++) await Task.Delay(250);
        Assert.Equal("Dialog Group", (await Group("DLG"))?.DeviceGroupName);

        Select("Dialog Group");
        Press("Edit");
        list.WaitForAssertion(() => list.FindAll(Dialog + " fluent-text-field")[0].Change("Dialog Group Renamed"), TimeSpan.FromSeconds(10));
        Press("Ok", Dialog);
        for (var wait = 0; (await Group("DLG"))?.DeviceGroupName != "Dialog Group Renamed" && wait < 20; wait++) await Task.Delay(250);
        Assert.Equal("Dialog Group Renamed", (await Group("DLG"))?.DeviceGroupName);

        Press("Delete");
        Press("OK", Dialog);
        for (var wait = 0; await Group("DLG") is not null && wait < 20; wait++) await Task.Delay(250);
        Assert.Null(await Group("DLG"));
    }
}
