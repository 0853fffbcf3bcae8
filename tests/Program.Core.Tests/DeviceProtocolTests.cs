using System.Net;
using System.Net.Sockets;
using System.Text;
using Microsoft.Extensions.Logging.Abstractions;
using ZenroRo.ElitePI.TransferV2.Services;
using ZenroRo.Network.SSHHelper.ZenroRo.Network.SSHHelper.Elite2;
using ZenroRo.NetworkDiscovery.Abstractions;
using ZenroRo.NetworkDiscovery.Concrete;

namespace Program.Core.Tests;

/// <summary>
/// The display's port-9700 protocol: the frames the ECM sends and how it reads the replies, against a
/// peer on this machine that answers with fixed bytes; and the MNDP fields of a discovery datagram.
/// </summary>
public class DeviceProtocolTests
{
    [Fact]
    public void Frames_carry_their_length_command_data_and_a_checksum_that_zeroes_the_byte_sum()
    {
        var frame = new SshNetDisplayCommandBuilder().UnzipFile(@".\temp\a.zip", "temp", false);

        var data = Encoding.ASCII.GetString(frame, 8, frame.Length - 9);
        Assert.Equal(new byte[] { 0xDE, 0xAD, 0xBE, 0xEF }, frame[..4]);
        Assert.Equal(frame.Length - 6, frame[4] | frame[5] << 8);
        Assert.Equal(0x17, frame[7]);
        Assert.Equal(@".\temp\a.zip;" + Path.Combine("temp", "*.*") + ";F", data);
        Assert.Equal(0, frame.Sum(b => b) % 256);
    }

    [Fact]
    public void Live_data_of_500_characters_is_compressed_into_one_chunk_marked_last_and_compressed()
    {
        var frames = new SshNetDisplayCommandBuilder().LiveData(3, new string('a', 500)).ToArray();

        Assert.Equal(0xA0 | 3, Assert.Single(frames)[8]);
    }

    [Fact]
    public async Task Run_program_succeeds_only_on_the_bare_eleven_byte_reply_and_otherwise_reports_the_text()
    {
        using var ok = new ScriptedPeer(_ => Reply(0x05, ""));
        using var refused = new ScriptedPeer(_ => Reply(0x05, "denied"));

        var success = await Commands(ok).RunProgramAsync("x.exe", default);
        var failure = await Commands(refused).RunProgramAsync("x.exe", default);

        Assert.True(success.Success);
        Assert.False(failure.Success);
        Assert.Equal("denied", failure.ErrorMessage);
    }

    [Fact]
    public async Task Current_params_need_exactly_four_fields()
    {
        using var peer = new ScriptedPeer(_ => Reply(0x04, @"C:\Elite\ElitePI.exe;1.8.0.24;1920x1080"));

        await Assert.ThrowsAsync<SerialProtocolException>(() => Commands(peer).GetCurrentParams(default));
    }

    [Fact]
    public async Task An_unzip_waits_for_the_status_reply_that_reports_done()
    {
        var statusRequests = 0;
        // Busy (status byte 0x00) twice, then done (0x32); the unzip frame itself gets no reply.
        using var peer = new ScriptedPeer(frame => frame[7] != 0x11 ? null
            : Reply(0x11, "\0", ++statusRequests < 3 ? (byte)0x00 : (byte)0x32));

        var result = await Commands(peer).UnzipFileAsync(@".\temp\a.zip", "temp", false, default);

        Assert.True(result.Success);
        Assert.Equal(3, statusRequests);
    }

    [Fact]
    public void Discovery_fields_are_read_big_endian_and_the_mac_becomes_the_key()
    {
        byte[] datagram = [0x00, 0x01, 0x00, 0x06, 0x02, 0x00, 0x00, 0xE1, 0x17, 0x01,
                           0x00, 0x05, 0x00, 0x02, (byte)'A', (byte)'B',
                           0x00, 0x11, 0x00, 0x04, 10, 0, 3, 7];

        var tlvs = NetworkDiscoveryService.MNDPHelper.Read(new BinaryReader(new MemoryStream(datagram)));
        var discovered = new DiscoveryDTO(tlvs, DateTime.UtcNow, "10.0.3.7");

        Assert.Equal("020000E11701", discovered.MACAddress);
        Assert.Equal("AB", discovered.Identity);
        Assert.Equal("10.0.3.7", discovered.IPv4Address);
    }

    private static ElitePiCommands Commands(ScriptedPeer peer) => new(NullLogger<ElitePiCommands>.Instance, peer);

    private static byte[] Reply(byte command, string payload, byte status = 0x00)
    {
        var reply = new byte[11 + payload.Length];
        new byte[] { 0xDE, 0xAD, 0xBE, 0xEF, (byte)(reply.Length - 6), 0, 1, command, 0, status }.CopyTo(reply, 0);
        Encoding.ASCII.GetBytes(payload).CopyTo(reply, 10);
        reply[^1] = (byte)-reply.Sum(b => b);
        return reply;
    }

    /// <summary>A device port on this machine: each frame it receives gets the answer the script gives (null = none).</summary>
    private sealed class ScriptedPeer : IForwardedPortLocal, IDisposable
    {
        private readonly TcpListener listener = new(IPAddress.Loopback, 0);

        public ScriptedPeer(Func<byte[], byte[]?> answer)
        {
            listener.Start();
            _ = Task.Run(async () =>
            {
                while (true)
                {
                    using var client = await listener.AcceptTcpClientAsync();
                    var buffer = new byte[1024];
                    var read = await client.GetStream().ReadAsync(buffer);
                    if (answer(buffer[..read]) is { } reply) await client.GetStream().WriteAsync(reply);
                }
            });
        }

        public string BoundHost => "127.0.0.1";
        public uint BoundPort => (uint)((IPEndPoint)listener.LocalEndpoint).Port;
        public void Dispose() => listener.Stop();
    }
}
