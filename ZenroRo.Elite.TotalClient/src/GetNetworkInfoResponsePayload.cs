/*
 * Describes one network interface with nullable status and speed, nullable identity strings, and
 * lists of gateways and IP addresses.
 */
using System.Collections.Generic;

namespace ZenroRo.Elite.TotalClient
{
    public class GetNetworkInfoResponsePayload
    {
        public long? OperationalStatus { get; set; }

        public long? Speed { get; set; }

        public string? Id { get; set; } = null;

        public string? Name { get; set; } = null;

        public string? Description { get; set; } = null;

        public string? PhysicalAddress { get; set; } = null;

        /// <summary>
        /// Gateways and IPAddresses start as empty lists rather than null, so items can be added
        /// without a null check.
        /// </summary>
        public List<string> Gateways { get; set; } = new List<string>();

        public List<string> IPAddresses { get; set; } = new List<string>();

    }
}
