using System.Net;
using System.Net.NetworkInformation;

namespace ZenroRo.ElitePI.TransferV2.Services.Model
{
    /// <summary>
    /// Addressing details for one display reached over an SSH network.
    /// </summary>
    public class SshNetTargetInfo
    {
        /// <summary>
        /// Gets the SSH network this PSSI belongs to.
        /// </summary>
        public SshNetwork SshNetwork { get; init; }

        public IPAddress IpAddr { get; init; }

        public PhysicalAddress MacAddr { get; init; }

        /// <summary>
        /// Gets the PSSI's SSH Port number.
        /// </summary>
        public uint Port { get; init; }

        /// <summary>
        /// One byte, so at most 256 distinct display addresses per target.
        /// </summary>
        public byte DisplayAddress { get; init; }
    }
}
