/*
 * Ping response for a display; Duraction is five minutes unless set otherwise.
 */
using ZenroRo.Elite.TotalClient.Abstractions;
using ZenroRo.Elite.TotalClient.Abstractions.RemoteServicesV2;

namespace ZenroRo.Elite.TotalClient
{
    public class DisplayPingMessageResponse
        : IDisplayPingMessageResponse
    {
        public TimeSpan Duraction { get; set; } = TimeSpan.FromMinutes(5);
    }
}
