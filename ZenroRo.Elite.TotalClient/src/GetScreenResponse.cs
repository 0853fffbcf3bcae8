/*
 * Wraps a screen call's result in the same shape as the network response: success flag, error,
 * payload, duration, timestamp and time zone.
 */
using ZenroRo.Elite.TotalClient.Abstractions.RemoteServicesV2;
using System;

namespace ZenroRo.Elite.TotalClient
{
    public record GetScreenResponse : IResponseWrapper<GetScreenResponsePayload>, IAgentReponse
    {
        public bool Success { get; set; }
        public ErrorDTO Error { get; set; } = null;
        public GetScreenResponsePayload Payload { get; set; } = null;
        public TimeSpan Duration { get; set; }
        public DateTime When { get; set; }
        public TimeZoneResponse TimeZone { get; set; } = null;
    }
}
