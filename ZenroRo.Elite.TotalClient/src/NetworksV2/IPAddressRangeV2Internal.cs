/*
 * Represents an inclusive span of addresses of one family, tests membership and enumerates every
 * address in it by treating the address bytes as one big-endian number. The constructor rejects
 * mismatched families and reversed bounds, so Contains and the enumerator compare byte arrays of
 * equal length. The enumerator copies Start's bytes and increments them in place, with carry,
 * until it has yielded End.
 */
using System.Net;
using System.Net.Sockets;
namespace ZenroRo.Elite.TotalClient.NetworksV2
{
    internal class IPAddressRangeV2Internal
    {
        public IPAddress Start { get; private set; }
        public IPAddress End { get; private set; }

        public IPAddressRangeV2Internal(IPAddress start, IPAddress end)
        {
            if (start.AddressFamily != end.AddressFamily)
            {
                throw new ArgumentException("Start and end IP addresses must be of the same address family.");
            }

            if (CompareIPAddresses(start, end) > 0)
            {
                throw new ArgumentException("Start IP address must be less than or equal to end IP address.");
            }

            Start = start;
            End = end;
        }

        public bool Contains(IPAddress address)
        {
            // The family check comes first so the byte comparisons after it never see arrays of
            // different length (4 bytes for IPv4, 16 for IPv6).
            return address.AddressFamily == Start.AddressFamily &&
                   CompareIPAddresses(Start, address) <= 0 &&
                   CompareIPAddresses(address, End) <= 0;
        }

        public IEnumerable<IPAddress> GetAllIPAddresses()
        {
            var startBytes = Start.GetAddressBytes();
            var endBytes = End.GetAddressBytes();

            var ipBytes = (byte[])startBytes.Clone();

            // Stop once End has been yielded, so the increment never wraps past the highest address.
            while (CompareIPAddresses(ipBytes, endBytes) <= 0)
            {
                yield return new IPAddress(ipBytes);
                if (CompareIPAddresses(ipBytes, endBytes) == 0)
                {
                    yield break;
                }
                IncrementIP(ipBytes);
            }
        }

        private static void IncrementIP(byte[] ipBytes)
        {
            for (var i = ipBytes.Length - 1; i >= 0; i--)
            {
                if (++ipBytes[i] != 0)
                {
                    break; // Increment completed, no carry-over
                }
            }
        }

        private static int CompareIPAddresses(IPAddress ip1, IPAddress ip2)
        {
            var bytes1 = ip1.GetAddressBytes();
            var bytes2 = ip2.GetAddressBytes();

            return CompareIPAddresses(bytes1, bytes2);
        }

        private static int CompareIPAddresses(byte[] bytes1, byte[] bytes2)
        {
            for (var i = 0; i < bytes1.Length; i++)
            {
                var comparison = bytes1[i].CompareTo(bytes2[i]);
                if (comparison != 0)
                {
                    return comparison;
                }
            }
            return 0;
        }
    }
}
