/*
 * Carries the outcome of a device restart request: a success flag, an optional error, the
 * duration, a timestamp, a time zone and an untyped payload that starts as null.
 */
using ZenroRo.Elite.TotalClient.Abstractions.RemoteServicesV2;
using System;
using System.Text.Json;

namespace ZenroRo.Elite.TotalClient
{
    internal class _IRestartDeviceReponse : IRestartDeviceReponse
    {
        public object? Payload { get; set; } = null;

        public TimeSpan Duration { get; set; }

        public bool Success { get; set; }

        public ErrorDTO? Error { get; set; }

        public DateTime When { get; set; }

        public TimeZoneResponse TimeZone { get; set; }
    }
}
