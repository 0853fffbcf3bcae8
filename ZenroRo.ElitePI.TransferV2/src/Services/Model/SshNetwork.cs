using System.Net;

namespace ZenroRo.ElitePI.TransferV2.Services.Model
{
    /// <summary>
    /// Network-wide settings; call Validate before use since init properties are not checked on
    /// assignment.
    /// </summary>
    public sealed class SshNetwork
    {
        /// <summary>
        /// The default IP address used by un-configured PSSI modules.
        /// </summary>
        private const string DefaultIpString = "192.168.1.20";
        /// <summary>
        /// Gets the network's ID string.
        /// </summary>
        public string Name { get; init; } = "Default Network";

        /// <summary>
        /// Gets the IP address of the network.
        /// </summary>
        public IPAddress IpAddr { get; init; } = IPAddress.Parse(DefaultIpString);

        /// <summary>
        /// Gets the starting port number to use for communication with the PSSI's.
        /// </summary>
        public ushort StartPort { get; init; }

        /// <summary>
        /// Gets the last port number to use for communication with the PSSI's.
        /// </summary>
        public ushort EndPort { get; init; }

        /// <summary>
        /// Gets the number of ports per channel for the PSSIs;
        /// </summary>
        public ushort PortsPerChannel { get; init; }

        /// <summary>
        /// Gets a value indicating whether communication with the PSSI's must pass through a router.
        /// </summary>
        public bool IsRouter { get; init; }

        /// <summary>
        /// Throws on the first invalid setting found; PortsPerChannel is never checked.
        /// </summary>
        public void Validate()
        {
            if (Name == null)
            {
                throw new ArgumentNullException(nameof(Name));
            }
            else if (string.IsNullOrWhiteSpace(Name))
            {
                throw new ArgumentException("Name cannot be blank.", nameof(Name));
            }

            if (IpAddr == null)
            {
                throw new ArgumentNullException(nameof(IpAddr));
            }

            if (StartPort == 0)
            {
                throw new ArgumentException("Starting port can not be 0.", nameof(StartPort));
            }

            if (EndPort == 0)
            {
                throw new ArgumentException("Ending port can not be 0.", nameof(EndPort));
            }

            // Port order is enforced only when routing; without a router, StartPort may exceed
            // EndPort.
            if (IsRouter && StartPort > EndPort)
            {
                throw new ArgumentException("Ending port must be greater than or equal to start port.", nameof(EndPort));
            }
        }
    }
}
