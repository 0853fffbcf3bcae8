/*
 * Holds one response: a success flag, an optional error, raw payload text, a timestamp and a time
 * zone.
 */
namespace ZenroRo.Elite.TotalClient;

public record TZResponseWrapper
{
    public bool Success { get; set; } = false;
    public Abstractions.RemoteServicesV2.ErrorDTO? Error { get; set; } = null;
    public String? Payload { get; set; } = null;
    /// <summary>
    /// Left at default, When is DateTime.MinValue.
    /// </summary>
    public DateTime When { get; set; } = default;
    public TimeZoneResponse? TimeZone { get; set; } = null;
}
