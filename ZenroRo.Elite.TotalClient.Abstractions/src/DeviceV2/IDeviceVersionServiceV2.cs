/*
 * Gives the target device software version and its stream, checks a product version string for
 * update and support status, and validates a stream.
 */
namespace ZenroRo.Elite.TotalClient.Abstractions.DeviceV2;

public interface IDeviceVersionServiceV2
{
    Version GetTargetVersion();
    Task<Stream> GetTargetVersionStreamAsync(CancellationToken cancellationToken = default);
    (bool IsUpdateAvailable, bool IsUnsupportedVersion) GetUpdateStatus(string productversion);
    Task<string?> ValidateEEPStreamAsync(Stream content, CancellationToken cancellationToken = default);
}
