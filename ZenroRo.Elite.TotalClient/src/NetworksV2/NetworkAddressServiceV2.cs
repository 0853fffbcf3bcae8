/*
 * Provides address helpers over System.Net: expanding a start and end pair or an address and mask
 * into the addresses they cover, listing the machine's IPv4 addresses with their masks, testing
 * whether an address lies in any local IPv4 subnet, and turning an address into a hex string. The
 * start and end path parses both strings and hands them to IPAddressRangeV2Internal, while the
 * subnet path relies on IPNetwork2. IsIPAddressLocal reads the live interface list on each call
 * through IsLocal, which tests each IPv4 unicast address with IsInSameSubnet.
 */
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using static ZenroRo.Elite.TotalClient.Abstractions.Networks.INetworkAddressServiceV2;
namespace ZenroRo.Elite.TotalClient.NetworksV2
{
    public class NetworkAddressServiceV2 : Abstractions.Networks.INetworkAddressServiceV2
    {
        #region Get IoT Addresses
        public string[] GetIPAddressRangeBetweenAddresses(string start, string end)
        {
            if (string.IsNullOrWhiteSpace(start))
                throw new ArgumentException("'start' cannot be null or whitespace.", nameof(start));
            if (string.IsNullOrWhiteSpace(end))
                throw new ArgumentException("'end' cannot be null or whitespace.", nameof(end));

            // Parse throws FormatException on text that is not an address; the range constructor
            // then throws ArgumentException when the families differ or start is above end.
            var ipAddressStart = System.Net.IPAddress.Parse(start);
            var ipAddressEnd = System.Net.IPAddress.Parse(end);
            var rangeDefinition = new IPAddressRangeV2Internal(ipAddressStart, ipAddressEnd);
            return rangeDefinition.GetAllIPAddresses().Select(x => x.ToString()).ToArray();
        }
        public bool IPAddressIsValid(string ip) => System.Net.IPAddress.TryParse(ip, out _);
        public Abstractions.Networks.IPV4AddressResponseDTO[] GetIPv4AddressesLocalMachine()
        {
            var results = new List<Abstractions.Networks.IPV4AddressResponseDTO>();

            var interfaces = NetworkInterface.GetAllNetworkInterfaces();
            foreach (var ni in interfaces)
            {
                if (ni.OperationalStatus == OperationalStatus.Up &&
                    ni.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                {
                    var ipProps = ni.GetIPProperties();
                    foreach (var ua in ipProps.UnicastAddresses)
                    {
                        if (ua.Address.AddressFamily == AddressFamily.InterNetwork) // IPv4
                        {
                            results.Add(new Abstractions.Networks.IPV4AddressResponseDTO(ua.Address.ToString(), ua.IPv4Mask.ToString()));
                        }
                    }
                }
            }

            return results.ToArray();
        }

        /// <summary>
        /// Get's all addresses in ranges
        /// </summary>
        public string[] GetIPAddressRangeSubnet(string address, string subnet)
        {
            var temp = System.Net.IPNetwork2.Parse(address, subnet);

            return temp.ListIPAddress(System.Net.FilterEnum.All).Select(x => x.ToString()).ToArray();
        }

        #endregion

        #region Query IP Range
        private static bool IsInSameSubnet(IPAddress address, IPAddress networkAddress, IPAddress subnetMask)
        {
            byte[] addressBytes = address.GetAddressBytes();
            byte[] networkAddressBytes = networkAddress.GetAddressBytes();
            byte[] maskBytes = subnetMask.GetAddressBytes();

            // Arrays of unequal length mean different families, e.g. an IPv6 address against an
            // IPv4 network, and that counts as not in the subnet.
            if (addressBytes.Length != networkAddressBytes.Length || addressBytes.Length != maskBytes.Length)
            {
                return false;
            }
            for (int i = 0; i < addressBytes.Length; i++)
            {
                if ((addressBytes[i] & maskBytes[i]) != (networkAddressBytes[i] & maskBytes[i]))
                {
                    return false;
                }
            }

            return true;
        }
        #endregion
        #region Is Same Subnet
        public bool IsIPAddressLocal(string Address)
        {
            var ip = IPAddress.Parse(Address);

            return IsLocal(ip);
        }
        private static bool IsLocal(IPAddress iPAddress)
        {
            // Unlike GetIPv4AddressesLocalMachine, this walks every interface regardless of status
            // or type, so a loopback interface's subnet also counts as local.
            var networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();

            foreach (var networkInterface in networkInterfaces)
            {
                var ipProps = networkInterface.GetIPProperties();

                foreach (var unicastAddress in ipProps.UnicastAddresses)
                {
                    if (unicastAddress.Address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        // Found an IPv4 address
                        if (IsInSameSubnet(iPAddress, unicastAddress.Address, unicastAddress.IPv4Mask))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        #endregion

        public string GetIPAddressAsComparableString(string ip)
        {
            if (IPAddress.TryParse(ip, out var ipAddress))
            {
                var ipBytes = ipAddress.GetAddressBytes();
                var resp = ConvertByteArrayToHexString(ipBytes);
                return resp;
            }

            return string.Empty;
        }
        string ConvertByteArrayToHexString(byte[] byteArray)
        {
            var responseString = BitConverter.ToString(byteArray).Replace("-", "");
            return responseString;
        }


    }
}
