/*
 * Provides IPv4 helpers over plain strings: validity and locality checks, a comparable string
 * form, ranges from start and end or from a subnet, and local machine addresses.
 */
namespace ZenroRo.Elite.TotalClient.Abstractions.Networks;

public interface INetworkAddressServiceV2
{
    string GetIPAddressAsComparableString(string ip);

    string[] GetIPAddressRangeBetweenAddresses(string start, string end);
    string[] GetIPAddressRangeSubnet(string address, string subnet);
    IPV4AddressResponseDTO[] GetIPv4AddressesLocalMachine();

    bool IPAddressIsValid(string ip);
    bool IsIPAddressLocal(string Address);
}
