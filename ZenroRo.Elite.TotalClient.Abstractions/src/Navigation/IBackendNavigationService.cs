/*
 * Builds a device details address from one device identifier string.
 */
namespace ZenroRo.Elite.TotalClient.Abstractions.Navigation;

public interface IBackendNavigationService
{
    string GetDeviceDetails(string deviceUUID);
}
