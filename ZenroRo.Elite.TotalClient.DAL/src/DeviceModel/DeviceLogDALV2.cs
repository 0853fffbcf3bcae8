/*
 * Holds one log entry for a device, with its level, UTC time, message, notes, exception names and
 * messages, and stack trace, and links it to a device through DeviceUUID and Device.
 */
using ZenroRo.Core.Tools.Collections;
using Microsoft.Extensions.Logging;

namespace ZenroRo.Elite.TotalClient.DAL.DeviceModel;

public record DeviceLogDALV2 : IDeviceUUID
{
    public string LogUUID { get; set; }

    public LogLevel LogLevel { get; set; }

    public DateTime LogWhenUTC { get; set; }

    public string LogMessage { get; set; }

    public string LogNotes { get; set; }

    public ValueList<string> ExceptionNames { get; set; }

    public ValueList<string> ExceptionMessages { get; set; }

    public string StackTrace { get; set; }

    public string DeviceUUID { get; set; }

    public DeviceDALV2 Device { get; set; }

    /// <summary>
    /// Each new entry gets a fresh GUID string and the current UTC time, and its strings and lists
    /// start empty instead of null.
    /// </summary>
    public DeviceLogDALV2()
    { 
        LogUUID = Guid.NewGuid().ToString();
        LogWhenUTC = DateTime.UtcNow;
        LogMessage = string.Empty;
        LogNotes = string.Empty;
        ExceptionNames = new ValueList<string>();
        ExceptionMessages = new ValueList<string>();
        StackTrace = string.Empty;
        DeviceUUID = Guid.Empty.ToString();
    }


}
