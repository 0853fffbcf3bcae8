namespace ZenroRo.Core.Tools.Abstractions.IO;

/// <summary>
/// Defines the contract for a scoped temporary file service that manages temporary file resources with controlled access.
/// </summary>
public interface IScopedTempFile : IDisposable
{
    /// <summary>
    /// TempFile path:  example: tmpabc123.tmp
    /// </summary>
    string FullName { get; }
}

/// <summary>
/// Defines the contract for a scoped temporary file service that manages temporary file resources with controlled access.
/// </summary>
public interface ITempFileService
{

    /// <summary>
    /// Provides scoped mutually exclusive access to temporary file operations.
    /// </summary>
    /// <remarks>
    /// Example:
    /// <code>
    /// using var tempFile = tempFileService.CreateScopedTempFile();
    /// // Perform operations with temp files
    /// </code>
    /// 
    /// This method ensures that temp file operations are performed with exclusive access,
    /// preventing conflicts or race conditions. The scoped access is automatically
    /// released when the disposable object is disposed, typically at the end of a using block.
    /// </remarks>
    IScopedTempFile CreateScopedTempFile();
}
