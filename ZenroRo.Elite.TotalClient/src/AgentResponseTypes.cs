using ZenroRo.Elite.TotalClient.Abstractions.RemoteServicesV2;
using System;
using System.Text.Json.Serialization;
using System.Xml.Serialization;

namespace ZenroRo.Elite.TotalClient;

public record Slot(string SlotName);

[Obsolete("Pending more details about where the backups are stored")]
public record DesignBackup(string UUID, DateTime When, string Name);



/// <summary>
/// Success, Payload and Error are settable so each reply record can be filled in after
/// construction.
/// </summary>
public interface IResponseWrapper<T> : IAgentReponse
{
    bool Success { get; set; }
    T Payload { get; set; }
    ErrorDTO Error { get; set; }

    /// <summary>
    /// the clock of the system sending the response
    /// </summary>
    DateTime When { get; set; }

    /// <summary>
    /// The timezone of the system sending the response
    /// </summary>
    TimeZoneResponse? TimeZone { get; set; }

    /// <summary>
    /// Default interface method, so it is reachable only through an IResponseWrapper reference, not
    /// on the record types directly.
    /// </summary>
    public TimeZoneInfo GetTimeZone()
    {
        // If the dto has no time zone it is because we do NOT know the timezone
        // so we default to the timezone of the server
        if (TimeZone == null)
        {
            // Local is the zone of the machine running this code, not of the sender.
            return TimeZoneInfo.Local;
        }
        else
        {
            // A null offset becomes zero, so the zone is treated as UTC-aligned rather than
            // unknown. CreateCustomTimeZone throws if Id is null, empty or whitespace, or if the
            // offset is not whole minutes or lies outside plus or minus fourteen hours.
            return TimeZoneInfo.CreateCustomTimeZone(TimeZone.Id, TimeSpan.FromSeconds(TimeZone.UTCOffSetSeconds ?? 0), TimeZone.DisplayName, TimeZone.DisplayName);
        }
    }
    
}


public record PingResponse : IResponseWrapper<object>
{
    public bool Success { get; set; }
    public ErrorDTO Error { get; set; } = null;
    public object Payload { get; set; } = null;
    public TimeSpan Duration { get; set; }
    public DateTime When { get; set; }
    public TimeZoneResponse? TimeZone { get; set; } = null;
}

public record RebootResponse : IResponseWrapper<object>
{
    public bool Success { get; set; }
    public ErrorDTO Error { get; set; } = null;
    public object Payload { get; set; } = null;

    public TimeSpan Duration { get; set; }

    public DateTime When { get; set; }

    public TimeZoneResponse? TimeZone { get; set; } = null;
}

public record RestartDisplaySoftwareReponse : IResponseWrapper<object>
{
    public bool Success { get; set; }
    public ErrorDTO Error { get; set; } = null;
    public object Payload { get; set; } = null;

    public TimeSpan Duration { get; set; }

    public DateTime When { get; set; }

    public TimeZoneResponse? TimeZone { get; set; } = null;
}

/// <summary>
/// All members are nullable; any may be absent in a reply.
/// </summary>
public record TimeZoneResponse
{
    public string Id { get; set; }  = null;

    public string DisplayName { get; set; } = null;

    public int? UTCOffSetSeconds { get; set; } = null;

}
