// Stand-in display device (see EliteDevice.csproj). "shell -c <command>" is the login shell sshd runs
// for each command; "serve" runs the port-9700 responder, the MNDP announcer and the watcher that
// drops the SSH sessions when the display software restarts.
using EliteDevice;

if (args is ["shell", "-c", var command])
    return DeviceShell.Run(command);
if (args is not ["serve"])
{
    Console.Error.WriteLine("usage: EliteDevice serve | shell -c <command>");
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
