/*
 * Contract for announcing design collection changes, singly or in batches of event DTOs, with an
 * asynchronous FlushAsync.
 */
using ZenroRo.Elite.TotalClient.Abstractions.CommonV2;

namespace ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2;

public interface IDesignCollectionEventPublisherServiceV2
{
    /// <summary>
    /// CrudOperations is a flags enum, so crud may combine operations.
    /// </summary>
    void OnDesignCollectionChanged(string DesignCollectionUUID, CrudOperations crud);
    void OnDesignCollectionsChanged(DesignCollectionChangedEventArgDTO[] items, bool WithParentUpdate);
    void OnDesignCollectionPublishedDevicesChanged(DesignCollectionPublishedDevicesChangedEventArgDTO[] items);
    void OnDesignCollectionScreenShotsChanged(DesignCollectionScreenShotsChangedEventArgDTO[] items);

    Task FlushAsync(CancellationToken none = default);
}
