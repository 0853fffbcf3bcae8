/*
 * Result of deleting folder contents: a success flag, an optional error and payload, plus the
 * call's duration, timestamp and time zone.
 */
using System;
using ZenroRo.Elite.TotalClient.Abstractions.RemoteServicesV2;

namespace ZenroRo.Elite.TotalClient
{
    public record DeleteFolderContentsResponse
        : IResponseWrapper<object>, IAgentReponse
    {
        public bool Success { get; set; }
        public ErrorDTO? Error { get; set; }
        public object? Payload { get; set; }

        public TimeSpan Duration { get; set; }
        public DateTime When { get; set; }
        public TimeZoneResponse? TimeZone { get; set; }
    }
}
