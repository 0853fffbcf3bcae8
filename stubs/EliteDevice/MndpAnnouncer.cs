// Stand-in display device: the MNDP announcement of the ENET box in front of it (MikroTik neighbour
// discovery, UDP 5678): 4 header bytes, then type/length (big-endian u16) and value for each field.
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace EliteDevice;

public static class MndpAnnouncer
{
    public static string Address => Environment.GetEnvironmentVariable("ELITE_DEVICE_ADDRESS") ?? "127.0.0.1";
    public static string MacAddress => Environment.GetEnvironmentVariable("ELITE_DEVICE_MAC") ?? "02:00:00:E1:17:01";
    public static string Identity => Environment.GetEnvironmentVariable("ELITE_DEVICE_IDENTITY") ?? "StandIn";
    static string Target => Environment.GetEnvironmentVariable("ELITE_DEVICE_MNDP_TARGET") ?? "127.0.0.1";

    public static async Task RunAsync(CancellationToken cancellationToken)
    {
        using var udp = new UdpClient();
        var started = DateTime.UtcNow;
        for (ushort sequence = 0; !cancellationToken.IsCancellationRequested; sequence++)
        {
            await udp.SendAsync(Announcement(sequence, (uint)(DateTime.UtcNow - started).TotalSeconds), new IPEndPoint(IPAddress.Parse(Target), 5678), cancellationToken);
            await Task.Delay(TimeSpan.FromSeconds(5), cancellationToken);
        }
    }

    static byte[] Announcement(ushort sequence, uint uptimeSeconds)
    {
        var packet = new List<byte> { 0, 0, (byte)(sequence >> 8), (byte)sequence };
        void Field(ushort type, byte[] value)
        {
            packet.AddRange([(byte)(type >> 8), (byte)type, (byte)(value.Length >> 8), (byte)value.Length]);
            packet.AddRange(value);
        }
        Field(0x0001, MacAddress.Split(':').Select(h => Convert.ToByte(h, 16)).ToArray());
        Field(0x0005, Encoding.Latin1.GetBytes(Identity));
        Field(0x0007, Encoding.Latin1.GetBytes("6.49"));
        Field(0x0008, Encoding.Latin1.GetBytes("MikroTik"));
        Field(0x000A, BitConverter.GetBytes(uptimeSeconds));
        Field(0x000C, Encoding.Latin1.GetBytes("ENET"));
        Field(0x0011, IPAddress.Parse(Address).GetAddressBytes());
        return [.. packet];
    }
}
