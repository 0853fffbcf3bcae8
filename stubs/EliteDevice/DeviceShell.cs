// Stand-in display device: the login shell sshd runs for each command the ECM sends. It reads the
// PowerShell command line (-EncodedCommand or -File), finds which of the ECM's scripts it carries
// from the script's first comment line ("# Ping.ps1: ..."), reads the arguments of the closing
// "&$sb ..." line, acts on the stand-in's own state and prints the JSON the script would print.
using System.Globalization;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace EliteDevice;

public static class DeviceShell
{
    public static int Run(string commandLine)
    {
        string script;
        var encoded = Regex.Match(commandLine, @"-EncodedCommand\s+(\S+)");
        var file = Regex.Match(commandLine, @"-File\s+""([^""]+)""");
        if (encoded.Success)
            script = Encoding.Unicode.GetString(Convert.FromBase64String(encoded.Groups[1].Value));
        else if (file.Success)
            script = File.ReadAllText(DeviceState.MapPath(file.Groups[1].Value));
        else
        {
            Console.Error.WriteLine($"not recognised: {commandLine}");
            return 127;
        }
        Console.Write(Execute(script));
        return 0;
    }

    public static string Execute(string script)
    {
        var name = Regex.Match(script, @"#\s*(\w+\.ps1)").Groups[1].Value;
        var invocation = script.Split('\n').Last(l => l.TrimStart().StartsWith("&$sb"));
        var args = ParseArguments(invocation.TrimStart()[4..]);
        var state = DeviceState.Load();
        object answer = name switch
        {
            "Ping.ps1" => new { Success = true, When = Iso(state.LocalNow), TimeZone = state.TimeZoneAnswer },
            "UpdateTime.ps1" => SetClock(state, args["dateTime"]),
            "GetTimeZone.ps1" => TimeZone(state, args.GetValueOrDefault("Set")),
            "DeleteFolderContents.ps1" => DeleteContents(args["path"]),
            "GetScreenShot.ps1" => ScreenShot(state, int.Parse(args["Width"]), int.Parse(args["Height"]), args["FullScreen"] == "$True"),
            "StartProcessNoParent.ps1" => StartProcess(state, args["ProcessPath"], args.GetValueOrDefault("ArgumentList") ?? ""),
            "ShowLocator.ps1" => ShowLocator(state, int.Parse(args["Duration"]), args["Name"]),
            _ => new { Success = false, Error = new { Code = 1, Message = $"script '{name}' is not known to this device" } },
        };
        return JsonSerializer.Serialize(answer);
    }

    static string Iso(DateTime when) => when.ToString("s", CultureInfo.InvariantCulture);

    /// <summary>Arguments as "-Name 'quoted value'" ('' is one quote, `" is ") or "-Name bare"; a name alone is a switch.</summary>
    static Dictionary<string, string> ParseArguments(string text)
    {
        var args = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (Match m in Regex.Matches(text, @"-(\w+)(?:\s+(?:'((?:[^']|'')*)'|([^\s;'-][^\s;]*)))?"))
            args[m.Groups[1].Value] = m.Groups[2].Success ? m.Groups[2].Value.Replace("''", "'").Replace("`\"", "\"")
                : m.Groups[3].Success ? m.Groups[3].Value : "$True";
        return args;
    }

    static object SetClock(DeviceState state, string dateTime)
    {
        string[] formats = ["MMMM dd, yyyy hh:mm:ss tt", "MMMM dd, yyyy HH:mm:ss tt", "MMMM dd, yyyy HH:mm:ss"];
        if (!DateTime.TryParseExact(dateTime, formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out var wanted)
            && !DateTime.TryParse(dateTime, CultureInfo.CurrentCulture, DateTimeStyles.None, out wanted))
            return new { Success = false, Error = new { Code = 1, Message = $"Cannot read '{dateTime}' as a date" } };
        state.ClockOffsetSeconds += (wanted - state.LocalNow).TotalSeconds;
        state.Save();
        return new { Success = true, When = Iso(state.LocalNow) };
    }

    static object TimeZone(DeviceState state, string? set)
    {
        if (set is not null)
        {
            if (!TimeZoneInfo.TryFindSystemTimeZoneById(set, out _))
                return new { Success = false, Error = new { Code = 1, Message = $"Cannot find a time zone with id '{set}'" } };
            state.TimeZoneId = set;
            state.Save();
        }
        return new { Success = true, Payload = state.TimeZoneId, When = Iso(state.LocalNow), TimeZone = state.TimeZoneAnswer };
    }

    static object DeleteContents(string path)
    {
        var folder = new DirectoryInfo(DeviceState.MapPath(path) + "/");
        foreach (var entry in folder.EnumerateFileSystemInfos())
        {
            if (entry is DirectoryInfo directory) directory.Delete(true); else entry.Delete();
        }
        return new { Success = true };
    }

    static object ScreenShot(DeviceState state, int width, int height, bool fullScreen)
    {
        var png = ScreenRenderer.Render(state, fullScreen ? state.Width : width, fullScreen ? state.Height : height);
        return new
        {
            Success = true,
            Payload = new
            {
                Screen = new { state.Width, state.Height },
                Zoomed = new { Width = fullScreen ? state.Width : width, Height = fullScreen ? state.Height : height },
                SourceBase64 = Convert.ToBase64String(png),
                ContentType = "image/png",
            },
        };
    }

    /// <summary>
    /// The display software is started again (its -f argument becomes the active design), or, for
    /// "powershell -File", the uploaded locator script runs. A restart drops the SSH sessions, as the
    /// real device's does: the responder (Program serve) does it when it sees the request file.
    /// </summary>
    static object StartProcess(DeviceState state, string processPath, string argumentList)
    {
        var file = Regex.Match(argumentList, @"-File\s+""([^""]+)""");
        if (processPath.Equals("powershell", StringComparison.OrdinalIgnoreCase) && file.Success)
        {
            Execute(File.ReadAllText(DeviceState.MapPath(file.Groups[1].Value)));
            return new { Success = true };
        }
        var design = Regex.Match(argumentList, @"-f""([^""]*)""");
        if (design.Success) DeviceState.ActiveDesign = design.Groups[1].Value;
        state.SoftwareStarts++;
        state.Save();
        File.WriteAllText(DeviceState.DropRequestPath, processPath);
        return new { Success = true };
    }

    static object ShowLocator(DeviceState state, int duration, string name)
    {
        state.Locator = duration > 0 ? name : "";
        state.LocatorUntilUtc = DateTime.UtcNow.AddSeconds(duration);
        state.Save();
        return new { Success = true };
    }
}
