// Stand-in display device: the display software's command port, 127.0.0.1:9700 on the device, which
// the ECM reaches through an SSH local forward. Frames: DE AD BE EF | length (LE, total - 6) | seq |
// command | data | checksum (all bytes sum to 0). One connection at a time, so an unzip is finished
// before the next status request is read.
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace EliteDevice;

public sealed class PortResponder(Action dropSshSessions)
{
    const byte GetCurrentParams = 0x04, RunProgram = 0x05, GetIPInfo = 0x0A, RequestStatus = 0x11, UnzipFile = 0x17, LiveData = 0x1B;
    readonly List<byte> liveDataChunks = [];

    public async Task RunAsync(CancellationToken cancellationToken)
    {
        var listener = new TcpListener(IPAddress.Loopback, 9700);
        listener.Start();
        while (!cancellationToken.IsCancellationRequested)
        {
            using var client = await listener.AcceptTcpClientAsync(cancellationToken);
            try
            {
                await ServeAsync(client.GetStream(), cancellationToken);
            }
            catch (Exception ex) when (ex is IOException or SocketException or OperationCanceledException)
            {
                Console.WriteLine($"9700: {ex.Message}");
            }
        }
    }

    async Task ServeAsync(NetworkStream stream, CancellationToken cancellationToken)
    {
        using var idle = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        idle.CancelAfter(TimeSpan.FromSeconds(30));
        var header = new byte[6];
        while (await ReadAsync(stream, header, idle.Token))
        {
            var frame = new byte[header[4] | header[5] << 8];
            if (!await ReadAsync(stream, frame, idle.Token)) return;
            byte seq = frame[0], command = frame[1];
            var data = frame[2..^1];
            var reply = Handle(seq, command, data);
            if (reply is not null) await stream.WriteAsync(reply, idle.Token);
        }
    }

    static async Task<bool> ReadAsync(NetworkStream stream, byte[] buffer, CancellationToken cancellationToken)
    {
        for (var read = 0; read < buffer.Length;)
        {
            var n = await stream.ReadAsync(buffer.AsMemory(read), cancellationToken);
            if (n == 0) return false;
            read += n;
        }
        return true;
    }

    byte[]? Handle(byte seq, byte command, byte[] data)
    {
        var text = Encoding.ASCII.GetString(data);
        Console.WriteLine($"9700: command {command:X2} {text}");
        switch (command)
        {
            case GetCurrentParams:
                var state = DeviceState.Load();
                return Reply(seq, command, 0x32, $"{DeviceState.ExecutablePath};{DeviceState.ActiveDesign};{DeviceState.ProductVersion};{state.Width}x{state.Height}");
            case GetIPInfo:
                return Reply(seq, command, 0x32, $"0;{MndpAnnouncer.MacAddress};{MndpAnnouncer.Address};255.0.0.0;0;;1;0.0.0.0");
            case RequestStatus:
                return Reply(seq, command, 0x32, "\0");
            case UnzipFile:
                Unzip(text.Split(';'));
                return null;
            case RunProgram:
                // The updater's result; the ECM reads it over SFTP by its Windows name C:\Elite\eepresult.json.
                if (!text.StartsWith("shutdown", StringComparison.OrdinalIgnoreCase))
                    File.WriteAllText(Path.Combine(DeviceState.Root, DeviceState.BaseDirectory + "eepresult.json"), $$"""{"code":200,"message":"{{Path.GetFileName(text.Replace('\\', '/'))}} ran","error":"","exitCode":0,"timeStamp":"{{DateTime.UtcNow:s}}"}""");
                // The orientation packages turn the screen: portrait is the taller side up.
                if (text.Contains("Portrait") || text.Contains("Landscape"))
                {
                    var turned = DeviceState.Load();
                    (turned.Width, turned.Height) = (text.Contains("Portrait") ? Math.Min(turned.Width, turned.Height) : Math.Max(turned.Width, turned.Height),
                        text.Contains("Portrait") ? Math.Max(turned.Width, turned.Height) : Math.Min(turned.Width, turned.Height));
                    turned.Save();
                }
                _ = Task.Delay(1000).ContinueWith(_ => dropSshSessions());
                return Reply(seq, command, 0x00, "");
            case LiveData:
                RecordLiveData(data);
                return Reply(seq, command, 0x00, "");
            default:
                return Reply(seq, command, 0x00, "");
        }
    }

    static byte[] Reply(byte seq, byte command, byte status, string payload)
    {
        var body = Encoding.ASCII.GetBytes(payload);
        var reply = new byte[11 + body.Length];
        new byte[] { 0xDE, 0xAD, 0xBE, 0xEF, (byte)(reply.Length - 6), (byte)((reply.Length - 6) >> 8), seq, command, 0x00, status }.CopyTo(reply, 0);
        body.CopyTo(reply, 10);
        reply[^1] = (byte)-reply.Sum(b => b);
        return reply;
    }

    /// <summary>"zip;dest\*.*;T|F": F puts every file straight into dest, T keeps the zip's folders.</summary>
    static void Unzip(string[] parts)
    {
        var destination = DeviceState.MapPath(parts[1].Replace("*.*", "").TrimEnd('\\', '/'));
        using var zip = ZipFile.OpenRead(DeviceState.MapPath(parts[0]));
        foreach (var entry in zip.Entries.Where(e => e.Name.Length > 0))
        {
            var target = Path.Combine(destination, parts[2] == "T" ? entry.FullName : entry.Name);
            Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            entry.ExtractToFile(target, true);
        }
    }

    /// <summary>
    /// A line is data[0] (1-18, with 0x20 first / 0x40 middle / 0x60 or 0xA0 last chunk, 0xA0 = zlib)
    /// and its text; the stand-in appends each line it receives to livedata.log.
    /// </summary>
    void RecordLiveData(byte[] data)
    {
        int line = data[0] & 0x1F, flags = data[0] & 0xE0;
        if (flags == 0x20) liveDataChunks.Clear();
        liveDataChunks.AddRange(data[1..]);
        // A first chunk shorter than 200 bytes is the only one (a short compressed text).
        if (flags == 0x40 || flags == 0x20 && data.Length > 200) return;
        var bytes = liveDataChunks.ToArray();
        liveDataChunks.Clear();
        string received;
        if (bytes.Length > 1 && bytes[0] == 0x78 && bytes[1] == 0x9C)
        {
            using var zlib = new ZLibStream(new MemoryStream(bytes), CompressionMode.Decompress);
            received = new StreamReader(zlib, Encoding.ASCII).ReadToEnd();
        }
        else received = Encoding.Latin1.GetString(bytes);
        File.AppendAllText(Path.Combine(DeviceState.Root, "livedata.log"), $"{DateTime.UtcNow:s} line {line}: {received}\n");
    }
}
