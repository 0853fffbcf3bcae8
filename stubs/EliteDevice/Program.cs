// Stand-in display device (see EliteDevice.csproj). "shell -c <command>" is the login shell sshd runs
// for each command; "serve" runs the port-9700 responder, the MNDP announcer and the watcher that
// drops the SSH sessions when the display software restarts. "sign <key.xml> <file> <package.eep>"
// makes a software package for it: a zip of the file and its RSA-SHA1 signature with the project's
// private key (CodeUpdate.private.xml; the ECM checks it with CodeUpdate.upk).
using System.IO.Compression;
using System.Security.Cryptography;
using EliteDevice;

if (args is ["shell", "-c", var command])
    return DeviceShell.Run(command);
if (args is ["sign", var keyFile, var file, var package])
{
    using var rsa = RSA.Create();
    rsa.FromXmlString(File.ReadAllText(keyFile));
    var content = File.ReadAllBytes(file);
    using var zip = ZipFile.Open(package, ZipArchiveMode.Create);
    using (var entry = zip.CreateEntry(Path.GetFileName(file)).Open()) entry.Write(content);
    using (var entry = zip.CreateEntry(Path.GetFileName(file) + ".signature").Open())
        entry.Write(rsa.SignData(content, HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1));
    return 0;
}
if (args is not ["serve"])
{
    Console.Error.WriteLine("usage: EliteDevice serve | shell -c <command> | sign <key.xml> <file> <package.eep>");
    return 2;
}

using var stop = new CancellationTokenSource();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Cancel(); };
AppDomain.CurrentDomain.ProcessExit += (_, _) => stop.Cancel();

var responder = new PortResponder(DropSshSessions);
await Task.WhenAny(responder.RunAsync(stop.Token), MndpAnnouncer.RunAsync(stop.Token), WatchRestartsAsync(stop.Token));
return 0;

// The display software restarting closes its SSH server's connections; here, every child of the
// stand-in's sshd listener (one per connection) is killed, and the listener takes the reconnect.
static void DropSshSessions()
{
    var pidFile = Environment.GetEnvironmentVariable("ELITE_DEVICE_SSHD_PID") ?? "/run/elite-device/sshd.pid";
    var listener = File.ReadAllText(pidFile).Trim();
    foreach (var stat in Directory.GetDirectories("/proc").Select(d => Path.Combine(d, "stat")).Where(File.Exists))
    {
        try
        {
            var fields = File.ReadAllText(stat);
            if (fields[(fields.LastIndexOf(')') + 2)..].Split(' ')[1] == listener)
                System.Diagnostics.Process.GetProcessById(int.Parse(fields[..fields.IndexOf(' ')])).Kill(true);
        }
        catch (Exception ex) when (ex is IOException or ArgumentException or InvalidOperationException) { }
    }
    Console.WriteLine("ssh sessions dropped");
}

static async Task WatchRestartsAsync(CancellationToken cancellationToken)
{
    while (!cancellationToken.IsCancellationRequested)
    {
        await Task.Delay(250, cancellationToken);
        if (!File.Exists(DeviceState.DropRequestPath)) continue;
        Console.WriteLine($"restart of {File.ReadAllText(DeviceState.DropRequestPath)}");
        File.Delete(DeviceState.DropRequestPath);
        await Task.Delay(1000, cancellationToken);
        DropSshSessions();
    }
}
