/*
 * Creates a file in the user's temp folder, named by a new GUID plus the given extension and
 * filled from a stream, and deletes it on Dispose. Because the constructor is private, instances
 * come only from the two factories.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace ZenroRo.Core.Tools.IO;

public class TempFile : IDisposable
{
    public static async Task<TempFile> CreateFromStreamAsync(string extension, CancellationToken cancellationToken)
    {
        // The stream is empty, so this overload yields an empty file with the extension.
        using var s = new MemoryStream();
        return await CreateFromStreamAsync(s, extension, cancellationToken);
    }

    public static async Task<TempFile> CreateFromStreamAsync(Stream stream, string extension, CancellationToken cancellationToken)
    {
        if (extension == null)
            throw new ArgumentNullException(nameof(extension));

        var tempFile = new TempFile()
        {
            FileInfo = new FileInfo(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + extension)),
        };

        using (var fs = tempFile.FileInfo.OpenWrite())
        {
            // Copies from the stream's current position, not from its start.
            await stream.CopyToAsync(fs, cancellationToken);
        }
        return tempFile;
    }

    TempFile()
    {
    }

    public override string? ToString()
    {
        return this.FileInfo?.Name;
    }

    public FileInfo? FileInfo { get; private set; }

    private bool disposedValue;

    protected virtual void Dispose(bool disposing)
    {
        if (!disposedValue)
        {
            if (disposing)
            {
                // Any exception from the existence check or the delete is swallowed, so disposal
                // does not throw for an undeletable file.
                try
                {
                    if (FileInfo.Exists)
                    {
                        FileInfo.Delete();
                    }
                }
                catch (Exception)
                {
                }
            }

            disposedValue = true;
        }
    }

    public void Dispose()
    {
        // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
