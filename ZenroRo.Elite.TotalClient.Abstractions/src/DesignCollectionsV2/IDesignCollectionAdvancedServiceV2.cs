/*
 * Contract for reaching a design collection's files by its UUID through read, write, read-write or
 * scoped temporary providers, and for creating a collection or refreshing its properties; each
 * call accepts an optional cancellation token.
 */
using ZenroRo.ElitePI.DesignerV2.Abstractions.Storage;

namespace ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2;

public interface IDesignCollectionAdvancedServiceV2
{
    Task<IFileReadProvider> GetFileReadProviderAsync(string DesignCollectionUUID, CancellationToken cancellationToken = default);

    Task<IScopedTempFileReadWriteProvider> GetScopedTempFileReadWriteProviderAsync(string DesignCollectionUUID, CancellationToken cancellationToken = default);

    Task<IFileWriteProvider> GetWriteProviderAsync(string DesignCollectionUUID, CancellationToken cancellationToken = default);

    Task<DesignCollectionDTOV2> UpdatePropertiesAfterWritingAsync(string DesignCollectionUUID, CancellationToken cancellationToken = default);

    /// <summary>
    /// The action receives an IDesignCollectionUpdateV2 describing the collection to create.
    /// </summary>
    Task<DesignCollectionDTOV2> CreateDesignCollectionAsync(Action<IDesignCollectionUpdateV2> updateaction, CancellationToken cancellationToken = default);

    Task<IFileReadWriteProvider> GetFileReadWriteProviderAsync(string DesignCollectionUUID, CancellationToken cancellationToken = default);
}
