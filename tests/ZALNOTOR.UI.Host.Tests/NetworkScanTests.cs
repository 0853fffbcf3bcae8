using System.Net;
using System.Net.Sockets;
using System.Text;
using Microsoft.Extensions.DependencyInjection;
using ZenroRo.Elite.TotalClient.Abstractions.ScannerV2;
using ZenroRo.Elite.TotalClient.Abstractions.ENETv2;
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
        var enet = await enets.CreateENETAsync(e =>
        {
            e.ENETName = "Lobby ENET";
            e.ENETCode = "LOBBY";
            e.ENETIPAddress = "127.0.0.3";
            e.ENETPhysicalAddress = "020000E11703";
            e.ENETOwner = "MANUAL";
        });
        using BunitContext context = new();
        // As the list links it: /ECM/ENETs/Details/127.0.0.3.
        var detail = QuickSetupWizardTests.RenderAsAdmin<ENETDetail>(context, scope.ServiceProvider, p => p.Add(d => d.ENETUUID, enet.ENETIPAddress));

        detail.WaitForAssertion(() => detail.FindAll("fluent-button").First(b => b.TextContent.Trim() == "Delete").Click(), TimeSpan.FromSeconds(20));
        detail.WaitForAssertion(() => detail.FindAll("fluent-dialog:not([hidden]) fluent-button").First(b => b.TextContent.Trim() == "OK").Click(), TimeSpan.FromSeconds(10));

        for (var wait = 0; (await enets.GetENETsAsync()).Any(e => e.ENETUUID == enet.ENETUUID) && wait < 20; wait++) await Task.Delay(250);
        Assert.DoesNotContain(await enets.GetENETsAsync(), e => e.ENETUUID == enet.ENETUUID);
    }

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
