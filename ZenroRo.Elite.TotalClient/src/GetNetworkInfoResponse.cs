/*
 * Carries the result of a network-info call: a success flag, an optional error, per-interface
 * payloads, and the call's duration, timestamp and time zone.
 */
using ZenroRo.Elite.TotalClient.Abstractions.RemoteServicesV2;
using System.Collections.Generic;
using System;

namespace ZenroRo.Elite.TotalClient
{



    public record GetNetworkInfoResponse : IResponseWrapper<List<GetNetworkInfoResponsePayload>>, IAgentReponse
    {
        public bool Success { get; set; }
        public ErrorDTO? Error { get; set; }
        /// <summary>
        /// Payload has no initializer, so it stays null unless it is set.
        /// </summary>
        public List<GetNetworkInfoResponsePayload>? Payload { get; set; }
        public TimeSpan Duration { get; set; }
        public DateTime When { get; set; }
        public TimeZoneResponse TimeZone { get; set; }
    }
}
