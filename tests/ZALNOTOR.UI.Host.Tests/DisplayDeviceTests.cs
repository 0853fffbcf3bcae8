using ZenroRo.Elite.TotalClient.Abstractions.ENETv2;
using Microsoft.Extensions.DependencyInjection;
using ZenroRo.Elite.TotalClient.Abstractions.DeviceV2;
using ZenroRo.Elite.TotalClient.Abstractions.RemoteServicesV2;
using ZenroRo.Elite.TotalClient.Abstractions.ScannerV2;
using ZenroRo.Core.Tools.Collections;
using ZenroRo.NetworkDiscovery.Abstractions;

namespace ZALNOTOR.UI.Host.Tests;

/// <summary>
/// The display jobs through <see cref="IRemoteServiceV2"/> as the host wires it, against the stand-in
/// display device (stubs/EliteDevice, started by test.sh at ELITE_DEVICE_ADDRESS:ELITE_DEVICE_PORT).
/// </summary>
[Collection("ECM host")]
public class DisplayDeviceTests
{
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
        var (device, found) = await RegisterStandInAsync(factory.Services);

        var ping = await remote.PingDeviceAsync(device, Timeout);
        await remote.RefreshDeviceDetailsAsync(device, Timeout);
        await remote.SetTimeZoneAsync(device, "Tokyo Standard Time", Timeout);
        var zone = await remote.GetTimeZoneAsync(device, Timeout);
        await remote.SetTimeZoneAsync(device, "W. Europe Standard Time", Timeout);
        var screenshot = await remote.AquireNewScreenShotAsync(device, Timeout);
        var restart = await remote.RestartSoftwareAsync(device, Timeout);
        var pingAfterRestart = await remote.PingDeviceAsync(device, Timeout);

        Assert.Equal([Port], found.SSHPorts);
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
}
