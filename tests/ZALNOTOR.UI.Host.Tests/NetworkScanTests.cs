using System.Net;
using System.Net.Sockets;
using System.Text;
using Microsoft.Extensions.DependencyInjection;
using ZenroRo.Elite.TotalClient.Abstractions.ScannerV2;
using ZenroRo.Elite.TotalClient.Abstractions.ENETv2;
using ZenroRo.Elite.TotalClient.Abstractions.DeviceV2;
using ZenroRo.Elite.TotalClient.Abstractions.GroupsV2;
using ZALNOTOR.UI.Components.Components.ENETs;
using Bunit;

namespace ZALNOTOR.UI.Host.Tests;

/// <summary>
/// The network scan as the host registers it: finds the SSH port among the open ones and turns it
/// into a display once.
/// </summary>
[Collection("ECM host")]
public class NetworkScanTests
{
    private readonly EcmHostFactory factory;

    public NetworkScanTests(EcmHostFactory factory) => this.factory = factory;

    [Fact]
    public async Task A_scan_tells_the_ssh_port_from_another_open_port_and_registers_one_display()
    {
        using var ssh = Listen("SSH-2.0-display\r\n");
        using var other = Listen("HTTP/1.0 400\r\n");
        var sshPort = (ushort)((IPEndPoint)ssh.LocalEndpoint).Port;
        var otherPort = (ushort)((IPEndPoint)other.LocalEndpoint).Port;
        var scanner = factory.Services.GetRequiredService<IScanningServiceV2>();

        var result = await scanner.ScanAsync("127.0.0.1", [sshPort, otherPort], 2);

        Assert.Equal(ScanStatusesV2.Success, result.ScanStatus);
        Assert.Equal([sshPort], result.PortsSSHOpened);
        Assert.Contains(otherPort, result.PortsOpened);

        var request = new ScanRegisterDeviceRequestDTOV2 { IPAddress = result.IPAddress, PortsSSHOpened = result.PortsSSHOpened };
        var first = await scanner.RegisterDevicesAsync([request]);
        var again = await scanner.RegisterDevicesAsync([request]);
        var gone = await scanner.RegisterDevicesAsync([request with { PortsSSHOpened = [] }]);

        var created = Assert.Single(first[0].NewDeviceUUIDs);
        Assert.Empty(again[0].NewDeviceUUIDs);
        Assert.Equal([created], again[0].ExitingDeviceUUIDs);
        Assert.Contains(created, gone[0].MissingDeviceUUIDs);
    }

    [Fact]
    public async Task A_scan_of_an_address_with_nothing_listening_finds_no_display()
    {
        var closed = Listen("");
        var port = (ushort)((IPEndPoint)closed.LocalEndpoint).Port;
        closed.Stop();

        var result = await factory.Services.GetRequiredService<IScanningServiceV2>().ScanAsync("127.0.0.1", [port], 2);

        Assert.Empty(result.PortsOpened);
        Assert.Empty(result.PortsSSHOpened);
    }

    [Fact]
    public async Task An_ENET_opened_by_its_address_is_deleted_from_its_details_page()
    {
        using var scope = factory.Services.CreateScope();
        var enets = scope.ServiceProvider.GetRequiredService<IENETServiceV2>();
        var enet = await CreateManualENETAsync(enets, "Lobby ENET", "LOBBY", 3);
        using BunitContext context = new();
        // As the list links it: /ECM/ENETs/Details/127.0.0.3.
        var detail = QuickSetupWizardTests.RenderAsAdmin<ENETDetail>(context, scope.ServiceProvider, p => p.Add(d => d.ENETUUID, enet.ENETIPAddress));

        detail.WaitForAssertion(() => detail.FindAll("fluent-button").First(b => b.TextContent.Trim() == "Delete").Click(), TimeSpan.FromSeconds(20));
        detail.WaitForAssertion(() => detail.FindAll("fluent-dialog:not([hidden]) fluent-button").First(b => b.TextContent.Trim() == "OK").Click(), TimeSpan.FromSeconds(10));

        for (var wait = 0; (await enets.GetENETsAsync()).Any(e => e.ENETUUID == enet.ENETUUID) && wait < 20; wait++) await Task.Delay(250);
        Assert.DoesNotContain(await enets.GetENETsAsync(), e => e.ENETUUID == enet.ENETUUID);
    }

    [Fact]
    public async Task The_ENET_list_links_each_address_to_its_details_page()
    {
        using var scope = factory.Services.CreateScope();
        var enets = scope.ServiceProvider.GetRequiredService<IENETServiceV2>();
        var enet = await CreateManualENETAsync(enets, "Garage ENET", "GARAGE", 4);
        using BunitContext context = new();

        var list = QuickSetupWizardTests.RenderAsAdmin<ENETList>(context, scope.ServiceProvider);
        list.WaitForAssertion(() => Assert.Contains(list.FindAll("fluent-anchor"),
            a => a.TextContent.Trim() == "127.0.0.4" && a.GetAttribute("href") == $"/ECM/ENETs/Details/{enet.ENETUUID}"), TimeSpan.FromSeconds(20));
        await enets.RemoveENETsAsync([enet.ENETUUID]);
    }

    [Fact]
    public async Task Set_Group_on_an_ENET_shows_an_error_when_its_display_cannot_be_moved()
    {
        using var scope = factory.Services.CreateScope();
        var enets = scope.ServiceProvider.GetRequiredService<IENETServiceV2>();
        var groups = scope.ServiceProvider.GetRequiredService<IDeviceGroupServiceV2>();
        var devices = scope.ServiceProvider.GetRequiredService<IDeviceServiceV2>();
        var enet = await CreateManualENETAsync(enets, "Roof ENET", "ROOF", 5);
        var device = await devices.CreateDeviceAsync(d =>
        {
            d.DeviceName = "Roof 1";
            d.DeviceCode = "R-1";
            d.DeviceNotes = "";
            d.ENet = n => { n.IPAddress = "127.0.0.5"; n.Port = 5120; };
        });
        var group = await groups.CreateDeviceGroupAsync(g => { g.DeviceGroupName = "Roof"; g.DeviceGroupCode = "RF"; });
        using BunitContext context = new();
        var detail = QuickSetupWizardTests.RenderAsAdmin<ENETDetail>(context, scope.ServiceProvider, p => p.Add(d => d.ENETUUID, enet.ENETIPAddress));

        detail.WaitForAssertion(() => detail.FindAll("fluent-button").First(b => b.TextContent.Trim() == "Set Group").Click(), TimeSpan.FromSeconds(20));
        detail.WaitForAssertion(() => detail.FindAll("fluent-dialog:not([hidden]) fluent-option").First(o => o.TextContent.Contains("RF - Roof")).Click(), TimeSpan.FromSeconds(10));
        // The group is removed while the picker is open, so moving the display into it fails.
        await groups.RemoveDeviceGroupsAsync([group.DeviceGroupUUID]);
        detail.WaitForAssertion(() => detail.FindAll("fluent-dialog:not([hidden]) fluent-button").First(b => b.TextContent.Trim() == "Select").Click(), TimeSpan.FromSeconds(10));

        detail.WaitForAssertion(() => Assert.Contains("Error occurred while processing the request", detail.Markup), TimeSpan.FromSeconds(20));
        await devices.RemoveDevicesAsync([device.DeviceUUID]);
        await enets.RemoveENETsAsync([enet.ENETUUID]);
    }

    /// <summary>An ENET added by hand at 127.0.0.<paramref name="host"/>.</summary>
    private static Task<ENETDTOV2> CreateManualENETAsync(IENETServiceV2 enets, string name, string code, int host) => enets.CreateENETAsync(e =>
    {
        e.ENETName = name;
        e.ENETCode = code;
        e.ENETIPAddress = $"127.0.0.{host}";
        e.ENETPhysicalAddress = $"020000E1170{host}";
        e.ENETOwner = "MANUAL";
    });

    private static TcpListener Listen(string greeting)
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        _ = Task.Run(async () =>
        {
            while (true)
            {
                using var client = await listener.AcceptTcpClientAsync();
                await client.GetStream().WriteAsync(Encoding.ASCII.GetBytes(greeting));
            }
        });
        return listener;
    }
}
