namespace ZenroRo.ElitePI.DesignerV2.Abstractions.Storage;

/// <summary>
/// Callers own the returned streams and must dispose the provider when done.
/// </summary>
public interface IFileReadProvider: IFileProvider, IDisposable
{
    /// <summary>
    /// Return the Hash string (base 64) for the desired elite path file
    /// </summary>
    /// <param name="elitepath">The path as it would be used within Elite</param>
    /// <param name="cancellationToken">Cancellation Token to cancel the task</param>
    /// <returns>Task containing the resulting Hash</returns>
    Task<string> GetHashAsync(string elitepath, CancellationToken cancellationToken);

    /// <summary>
    /// Asynchronously return a read-only stream containing the requested elite path file
    /// </summary>
    /// <param name="elitepath">The path as it would be used within Elite</param>
    /// <param name="cancellationToken">Cancellation Token to cancel the task</param>
    /// <returns>Task containing the requested Stream</returns>
    Task<Stream> GetReadOnlyStreamAsync(string elitepath, CancellationToken cancellationToken);

    /// <summary>
    /// Asynchronously return a read-only stream containing the System Designer File and the base64 encoded Hash of it
    /// </summary>
    /// <param name="cancellationToken">Cancellation Token to cancel the task</param>
    /// <returns>Task containing resulting Stream and Hash</returns>
    Task<(Stream, string)> GetDesignReadOnlyStreamAsync(CancellationToken cancellationToken);

    /// <summary>
    /// Asynchronously attempts to return the locaton of the valid Store (that is, a folder that has the config and ipr files in it)
    /// </summary>
    /// <param name="cancellationToken">Cancellation Token to cancel the task</param>
    /// <returns>Empty string if no valid store is found, the path to it otherwise (includes the file name in the Elite full path semantic on the filesystem)
    /// </returns>
    Task<string> ValidAsync(CancellationToken cancellationToken);

    /// <summary>
    /// Gets a flat, read-only list of the entire directory listing under the store
    /// </summary>
    Task<IReadOnlyList<string>> GetDirectoryListingAsync(CancellationToken cancellationToken);
}
