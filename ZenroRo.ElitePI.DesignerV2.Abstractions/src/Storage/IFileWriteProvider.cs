namespace ZenroRo.ElitePI.DesignerV2.Abstractions.Storage;

/// <summary>
/// Paths given to the write members must come from GetNormalizedPath, not raw Elite paths.
/// </summary>
public interface IFileWriteProvider : IFileProvider, IDisposable
{
    /// <summary>
    /// Returns all the items in the file system back to factory defaults, including the .design portion and also the content.base lists
    /// </summary>
    /// <param name="cancellationToken">Cancellation Token to cancel the task</param>
    /// <returns>void</returns>
    Task EraseAllContentAsync(CancellationToken cancellationToken);

    /// <summary>
    /// Asynchronously return a writtable stream representing the normalized subpath
    /// </summary>
    /// <param name="normalizedpath">The normalized path as returned by the <see cref="IFileProvider.GetNormalizedPath"/></param>
    /// <param name="cancellationToken">Cancellation Token to cancel the task</param>
    /// <returns>Task containing the desired stream open for writing</returns>
    Task<Stream> GetWritableStreamAsync(WritePathTuple normalizedpath, CancellationToken cancellationToken);

    /// <summary>
    /// Returns a task that generates the elite file TOC (table of contents) based on the files already in the store
    /// Typically this is followed by a GetReadOnlyStreamAsync and WriteStreamAsync (one for each file only)
    /// </summary>
    /// <param name="cancellationToken">Cancellation Token to cancel the task</param>
    /// <returns>Task representing the action the store is asynchronously doing</returns>
    Task WriteTOCFromHashStreamsAsync(CancellationToken cancellationToken);

    /// <summary>
    /// Writes a table of contents from entries the caller supplies, instead of building it from the
    /// store's files.
    /// </summary>
    Task WriteTOCAsync(TOCTupleJson[] b, CancellationToken cancellationToken);

    /// <summary>
    /// Takes a readable stream from One Store Location and write it to the store location
    /// </summary>
    /// <param name="np">The storage path, normalized</param>
    /// <param name="sreard">The stream to read from</param>
    /// <param name="cancellationToken">Cancellation Token to cancel the task</param>
    /// <returns>Task representing the action the store is asynchronously doing</returns>
    Task WriteStreamAsync(WritePathTuple np, Stream sreard, CancellationToken cancellationToken);

    /// <summary>
    /// Takes the same normalized path tuple that the write members use.
    /// </summary>
    Task DeleteItemAsync(WritePathTuple np, CancellationToken cancellationToken);
}
