/*
 * Request to register one device found by a scan, giving its addresses as strings.
 */
using ZenroRo.Elite.TotalClient.Abstractions.CommonV2;
using System;
using System.Text.Json.Serialization;

namespace ZenroRo.Elite.TotalClient.Abstractions.ScannerV2
{
    public record ScanRegisterDeviceRequestDTOV2
    {
        /// <summary>
        /// Either address may be null.
        /// </summary>
        public string? IPAddress { get; init; }
        public string? PhysicalAddress { get; init; }
        /// <summary>
        /// Starts as an empty array rather than null.
        /// </summary>
        public ushort[] PortsSSHOpened { get; init; } = Array.Empty<ushort>();
    }
}
