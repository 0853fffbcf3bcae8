/*
 * Contract for building and decoding device links and extracting URLs from text.
 */
namespace ZenroRo.Elite.TotalClient.Abstractions;

public interface IDeepLinkingServiceV2
{
    string DecodeDeviceLinkOrDefault(string uri);
    string GenerateDeviceLink(string DeviceUUID);
    string GetAsHTML(string input);
    string[] GetUrls(string input);
}
