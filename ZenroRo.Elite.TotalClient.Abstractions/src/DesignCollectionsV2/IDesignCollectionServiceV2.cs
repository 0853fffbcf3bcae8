/*
 * Declares the service for whole design collections: creating one from a ZIP stream, updating,
 * copying, listing, removing, and downloading a collection as a ZIP. Three async events report
 * changes to collections, to the devices they are published on, and to their screenshots. Each
 * event carries an array of change records, so one raise can cover many collections. The lookups
 * by ZIP content or by hash may return null.
 */
using ZenroRo.Core.Tools.AsyncEvent;

namespace ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2;

public interface IDesignCollectionServiceV2 : ISimpleRefreshEvent
{
    string DesignCollectionCodeInitialValue { get; }
    event AsyncEventHandler<DesignCollectionChangedEventArgDTO[]> DesignCollectionsChanged;
    event AsyncEventHandler<DesignCollectionPublishedDevicesChangedEventArgDTO[]> DesignCollectionPublishedDevicesChanged;
    event AsyncEventHandler<DesignCollectionScreenShotsChangedEventArgDTO[]> DesignCollectionScreenShotsChanged;
    /// <summary>
    /// The ZIP name is passed apart from the stream, and updateaction sets the collection's fields
    /// through IDesignCollectionUpdateV2.
    /// </summary>
    Task<DesignCollectionDTOV2> CreateDesignCollectionFromZipAsync(Stream ZIPStream, string ZIPName, Action<IDesignCollectionUpdateV2> updateaction, CancellationToken cancellationToken = default);
    Task<DesignCollectionDTOV2?> GetExistingDesignCollectionFromZipOrDefaultAsync(Stream ZIPStream, CancellationToken cancellationToken = default);
    Task<DesignCollectionDTOV2> UpdateDesignCollectionAsync(string DesignCollectionUUID, Action<IDesignCollectionUpdateV2> updateaction, CancellationToken cancellationToken = default);
    Task<DesignCollectionDTOV2[]> GetDesignCollectionsAsync(CancellationToken cancellationToken = default);
    /// <summary>
    /// Takes an array of UUIDs, so several collections are removed in one call.
    /// </summary>
    Task RemoveDesignCollectionsAsync(string[] DesignCollectionUUID, CancellationToken cancellationToken = default);
    Task<DownloadDesignCollectionResponseWithStream> DownloadDesignCollectionAsZipAsync(string DesignCollectionUUID, CancellationToken cancellationToken = default);
    Task<DesignCollectionDTOV2> GetDesignCollectionAsync(string DisplayDesignCollectionUUID, CancellationToken cancellationToken = default);
    Task<DesignCollectionDTOV2?> GetExistingDesignCollectionFromHashOrDefaultAsync(string hash, CancellationToken cancellationToken = default);
    /// <summary>
    /// Takes an array of design UUIDs and returns one mini DTO array.
    /// </summary>
    Task<DesignCollectionMiniDTOV2[]> GetDesignCollectionMiniDTOs(string[] designUUIDS, CancellationToken cancellationToken = default);
    Task<DesignCollectionDTOV2> CopyDesignAsync(DesignCollectionDTOV2 collection, CancellationToken cancellationToken = default);
}
