// Stand-in display device: its folder and settings. The folder (ELITE_DEVICE_ROOT) is what the
// display software's base directory C:\Elite\ is on the real device: ElitePI.ini, temp\ and the two
// design slots current1\ and current2\ (links to /current1 and /current2, which SFTP also shows as
// "/current1" and "/current2").
using System.Text.Json;

namespace EliteDevice;

public sealed class DeviceState
{
    public const string BaseDirectory = @"C:\Elite\";
    public const string ExecutablePath = BaseDirectory + "ElitePI.exe";
    public const string ProductVersion = "1.8.0.24";

    public string TimeZoneId { get; set; } = "W. Europe Standard Time";
    public double ClockOffsetSeconds { get; set; }
    public int Width { get; set; } = 1920;
    public int Height { get; set; } = 1080;
    public string Locator { get; set; } = "";
    public DateTime LocatorUntilUtc { get; set; }
    public int SoftwareStarts { get; set; }

    public static string Root => Environment.GetEnvironmentVariable("ELITE_DEVICE_ROOT") ?? "/srv/elite-device";
    static string StatePath => Path.Combine(Root, "device.json");
    static string IniPath => Path.Combine(Root, "ElitePI.ini");
    public static string DropRequestPath => Path.Combine(Root, ".drop-ssh");

    public static DeviceState Load() =>
        File.Exists(StatePath) ? JsonSerializer.Deserialize<DeviceState>(File.ReadAllText(StatePath)) ?? new() : new();

    public void Save() => File.WriteAllText(StatePath, JsonSerializer.Serialize(this));

    public TimeZoneInfo Zone => TimeZoneInfo.FindSystemTimeZoneById(TimeZoneId);

    /// <summary>The device clock: this machine's clock moved by the offset the ECM last set, in the device's zone.</summary>
    public DateTime LocalNow => TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow.AddSeconds(ClockOffsetSeconds), Zone);

    public object TimeZoneAnswer => new
    {
        Id = TimeZoneId,
        Zone.DisplayName,
        UTCOffSetSeconds = (int)Zone.GetUtcOffset(DateTime.UtcNow).TotalSeconds,
    };

    /// <summary>The active design as the ini's [Startup] ParamConfigFileName holds it, written back verbatim.</summary>
    public static string ActiveDesign
    {
        get => File.ReadAllLines(IniPath).Select(l => l.Split('=', 2)).Where(p => p.Length == 2 && p[0].Trim() == "ParamConfigFileName").Select(p => p[1].Trim()).FirstOrDefault() ?? "";
        set => File.WriteAllText(IniPath, $"[Startup]\r\nParamConfigFileName={value}\r\n");
    }

    /// <summary>
    /// The file a device path names: C:\Elite\ and a leading / are taken off; what is left is first
    /// tried as the literal name SFTP gave the file (".\temp\x.ps1"), then with \ read as /.
    /// </summary>
    public static string MapPath(string devicePath)
    {
        var rest = devicePath.StartsWith(BaseDirectory, StringComparison.OrdinalIgnoreCase) ? devicePath[BaseDirectory.Length..] : devicePath;
        if (rest.Equals(BaseDirectory.TrimEnd('\\'), StringComparison.OrdinalIgnoreCase)) rest = "";
        rest = rest.TrimStart('/');
        var literal = Path.Combine(Root, rest);
        return File.Exists(literal) ? literal : Path.Combine(Root, rest.Replace('\\', '/'));
    }
}
