/*
 * Device-side calls: pushing a screenshot as raw bytes with its content type, and pushing a
 * DeviceStatusV2 value, which returns a DeviceDTOV2.
 */
namespace ZenroRo.Elite.TotalClient.Abstractions.DeviceV2;

public interface IDeviceAdvancedServiceV2
{
    Task<PushDeviceScreenShotResponseDTOV2> PushDeviceScreenShot(string uuid, string contentType, byte[] data, CancellationToken cancellationToken = default);
    Task<DeviceDTOV2> PushDeviceStatusAsync(string DisplayDeviceUUID, DeviceStatusV2 deviceStatusV2, CancellationToken cancellationToken = default);
}
