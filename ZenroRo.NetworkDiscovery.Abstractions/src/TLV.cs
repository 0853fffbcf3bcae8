using System;
using System.Text;

namespace ZenroRo.NetworkDiscovery.Abstractions
{
    /// <summary>
    /// MikroTik Mac Telnet TLV types.
    /// </summary>
    public enum TLVType : ushort
    {
        /// <summary>
        /// 0x001 MAC-address. Length: 6 byte.
        /// </summary>
        MACAddress = 0x001,
        /// <summary>
        /// 0x0005 RouterOS identity. Varchar 255
        /// </summary>
        Identity = 0x0005,
        /// <summary>
        /// 0x0007 RouterOS Version. Varchar 255
        /// </summary>
        Version = 0x0007,
        /// <summary>
        /// 0x0008 RouterOS Platform/Architecture. Varchar 255
        /// </summary>
        Platform = 0x00008,
        /// <summary>
        /// 0x000A RouterOS Uptime. UINT32
        /// </summary>
        Uptime = 0x000A,
        /// <summary>
        /// 0x000B RouterOS "Software ID", used in the obfuscation of a key which unlocks additional features. 16 bytes
        /// </summary>
        SoftwareID = 0x000B,
        /// <summary>
        /// 0x000C RouterOS Board/Model name. Varchar 255
        /// </summary>
        BoardName = 0x000C,
        /// <summary>
        /// 0x000E RouterOS Unpack, unknown usage
        /// </summary>
        Unpack = 0x000E,
        /// <summary>
        /// 0x000F Link-time IPv6 address
        /// </summary>
        IPv6Address = 0x000F,
        /// <summary>
        /// 0x0010 RouterOS Interface Name
        /// </summary>
        InterfaceName = 0x0010,
        /// <summary>
        /// 0x0011 Non-standard extension, provides IPv4 info
        /// <see href=" https://wiki.mikrotik.com/wiki/Manual:IP/Neighbor_Discovery#Extensions_of_MNDP_.28v4.29"
        /// /> - “RouterOS Management Neighbor Discovery Protocol v4”
        /// </summary>
        IPv4Address = 0x0011,
    }

    /// <summary>
    /// Base record defining data included in MikroTik Mac Telnet TLV types
    /// </summary>
    /// <param name="Type">TLV type</param>
    /// <param name="Length">Number of bytes</param>
    /// <param name="Value">Raw data</param>
    public record TLV(TLVType Type, ushort Length, byte[] Value)
    {
        /// <summary>
        /// Decoded string using Latin-1 (ISO-8859-1) encoding
        /// </summary>
        public string StringValue => Encoding.GetEncoding(28591).GetString(Value);
    }
}
