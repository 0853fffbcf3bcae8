/*
 * Takes device change notices through synchronous void methods, and FlushAsync is the only
 * asynchronous member.
 */
using ZenroRo.Elite.TotalClient.Abstractions.CommonV2;

namespace ZenroRo.Elite.TotalClient.Abstractions.DeviceV2;

public interface IDeviceEventPublisherServiceV2
{
    Task FlushAsync(CancellationToken none = default);
    void OnDisplayDeviceChanged(string DeviceUUID, CrudOperations crud);
    void OnDisplayDevicesChanged(DeviceChangedEventArgDTO[] items, bool WithParentUpdate);
}
