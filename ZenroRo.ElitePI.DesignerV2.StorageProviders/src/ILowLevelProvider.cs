/*
 * Contract for a storage backend: GetNormalizedPath turns a raw path into a WritePathTuple for the
 * write and delete members, while GetReadOnlyStreamAsync takes the raw path directly.
 */
using System;
using System.Collections.Generic;
using ZenroRo.ElitePI.DesignerV2.Abstractions.Storage;

namespace ZenroRo.ElitePI.DesignerV2.StorageProviders
{
    public interface ILowLevelProvider : IDisposable
    {
        Task<Stream> GetReadOnlyStreamAsync(string elitepath, CancellationToken cancellationToken);
        /// <summary>
        /// Call this before any write or delete, since those members take its tuple.
        /// </summary>
        WritePathTuple GetNormalizedPath(string elitepath);
        Task<Stream> GetWriteStreamAsync(WritePathTuple normalizedpath, CancellationToken cancellationToken);
        Task<IReadOnlyList<string>> GetDirectoryListingAsync(CancellationToken cancellationToken);
        Task EraseAllContentAsync(CancellationToken cancellationToken);
        Task WriteStreamAsync(WritePathTuple normalizedpath, Stream sreard, CancellationToken cancellationToken);
        Task DeleteItemAsync(WritePathTuple normalizedpath, CancellationToken cancellationToken);
    }
}
