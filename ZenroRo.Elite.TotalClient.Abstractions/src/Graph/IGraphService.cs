/*
 * Builds graphs of devices or of design collections. Each kind has a parameterless form and a form
 * that takes a filter and a GraphContainment, and the collection form can also start from a given
 * collection UUID.
 */
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2;
using ZenroRo.Elite.TotalClient.Abstractions.DeviceV2;

namespace ZenroRo.Elite.TotalClient.Abstractions.Graph;

public interface IGraphService 
{
    Task<Graph> GetDeviceGraphAsync(CancellationToken clt = default);
    Task<Graph> GetDeviceGraphAsync(Func<DeviceDTOV2, bool> filter, GraphContainment graphContainment, CancellationToken clt = default);
    Task<Graph> GetCollectionGraphAsync(CancellationToken clt = default);
    Task<Graph> GetCollectionGraphAsync(Func<DesignCollectionDTOV2, bool> filter, GraphContainment graphContainment, CancellationToken clt, string? startingCollectionUUID = null);
}
