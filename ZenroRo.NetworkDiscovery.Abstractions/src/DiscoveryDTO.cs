using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace ZenroRo.NetworkDiscovery.Abstractions
{
    /// <summary>
    /// Representing a discovered MikroTik device
    /// </summary>
    /// <param name="TLVs">Collection of the raw TLV structures included in the discovery broadcast.</param>
    /// <param name="When">UTC Time when the network discovery broadcast was captured/received.</param>
    /// <param name="IPAddresEndPoint">String containing the IPv6 scope for UDP based discovery.</param>
    public record DiscoveryDTO(TLV[] TLVs, DateTime When, string IPAddresEndPoint)
    {
        /// <summary>
        /// MAC Address of the interface used for discovery, if available
        /// </summary>
        /// <remarks><see cref="TLVType.MACAddress"/> or null</remarks>
        public string? MACAddress => TLVs.Where(x => x.Type == TLVType.MACAddress).FirstOrDefault()?.Value is byte[] bytes ? BitConverter.ToString(bytes).Replace("-", "") : null;
        /// <summary>
        /// Hostname
        /// </summary>
        /// <remarks><see cref="TLVType.Identity"/> or null</remarks>
        public string? Identity => TLVs.Where(x => x.Type == TLVType.Identity).FirstOrDefault()?.StringValue;
        /// <summary>
        /// Version
        /// </summary>
        /// <remarks><see cref="TLVType.Version"/> or null</remarks>
        public string? Version => TLVs.Where(x => x.Type == TLVType.Version).FirstOrDefault()?.StringValue;
        /// <summary>
        /// Platform
        /// </summary>
        /// <remarks><see cref="TLVType.Platform"/> or null</remarks>
        public string? Platform => TLVs.Where(x => x.Type == TLVType.Platform).FirstOrDefault()?.StringValue;
        /// <summary>
        /// Uptime
        /// </summary>
        /// <remarks><see cref="TLVType.Uptime"/> or null</remarks>
        public TimeSpan? Uptime => TLVs.Where(x => x.Type == TLVType.Uptime).FirstOrDefault()?.Value is byte[] bytes ? TimeSpan.FromSeconds(BitConverter.ToUInt32(bytes)) : null;
        /// <summary>
        /// Software ID, can be used on the router to generate a sofware ID when trying to access licensed features
        /// </summary>
        /// <remarks><see cref="TLVType.SoftwareID"/> or null</remarks>
        public string? SoftwareID => TLVs.Where(x => x.Type == TLVType.SoftwareID).FirstOrDefault()?.StringValue;
        /// <summary>
        /// Board name
        /// </summary>
        /// <remarks><see cref="TLVType.BoardName"/> or null</remarks>
        public string? BoardName => TLVs.Where(x => x.Type == TLVType.BoardName).FirstOrDefault()?.StringValue;
        /// <summary>
        /// Raw bytes
        /// </summary>
        /// <remarks><see cref="TLVType.Unpack"/> or null</remarks>
        public byte[]? Unpack => TLVs.Where(x => x.Type == TLVType.Unpack).FirstOrDefault()?.Value;
        /// <summary>
        /// Link time IPv6 address
        /// </summary>
        /// <remarks><see cref="TLVType.IPv6Address"/> or null</remarks>
        public string? IPv6Address => TLVs.Where(x => x.Type == TLVType.IPv6Address).FirstOrDefault()?.Value is byte[] bytes ? new IPAddress(bytes).ToString() : null;
        /// <summary>
        /// Interface name
        /// </summary>
        /// <remarks><see cref="TLVType.InterfaceName"/> or null</remarks>
        public string? InterfaceName => TLVs.Where(x => x.Type == TLVType.InterfaceName).FirstOrDefault()?.StringValue;
        /// <summary>
        /// IPv4 address
        /// </summary>
        /// <remarks><see cref="TLVType.IPv4Address"/> or null</remarks>
        public string? IPv4Address => TLVs.Where(x => x.Type == TLVType.IPv4Address).FirstOrDefault()?.Value is byte[] bytes ? new IPAddress(bytes).ToString() : null;
        /// <summary>
        /// Renders every TLV in capture order, including types with no matching property, so it
        /// doubles as a dump of the whole announcement.
        /// </summary>
        public override string ToString()
        {
            // Each entry shows the type, the declared length, the Latin-1 text and the hex bytes
            // side by side, so binary fields like the MAC or uptime still come out readable. With
            // an empty Value the text and hex parts are both empty strings.
            IEnumerable<string> works = TLVs.Select(x => $"{x.Type} {x.Length} {x.StringValue} {BitConverter.ToString(x.Value)}");
            // An announcement with no TLVs produces an empty string.
            return string.Join(", ", works);
        }
    }
}
