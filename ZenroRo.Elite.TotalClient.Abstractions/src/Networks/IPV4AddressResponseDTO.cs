/*
 * Carries an IPv4 address with an optional mask that may be null.
 */
namespace ZenroRo.Elite.TotalClient.Abstractions.Networks;

public record IPV4AddressResponseDTO(string IPV4Address, string? IPV4Mask)
{ }
