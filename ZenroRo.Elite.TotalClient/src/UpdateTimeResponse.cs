/*
 * Holds a response's success flag, error, payload, duration, timestamp and optional time zone; as
 * a record, instances with equal property values compare equal.
 */
using ZenroRo.Elite.TotalClient.Abstractions.RemoteServicesV2;
using System;

namespace ZenroRo.Elite.TotalClient
{
    public record UpdateTimeResponse : IResponseWrapper<object>, IAgentReponse
    {
        public bool Success { get; set; }
        public ErrorDTO Error { get; set; }
        public object? Payload { get; set; }
        public TimeSpan Duration { get; set; }
        public DateTime When { get; set; }
        public TimeZoneResponse? TimeZone { get; set; }
    }
}
