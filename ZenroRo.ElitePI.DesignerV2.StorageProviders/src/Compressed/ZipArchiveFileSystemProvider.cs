using System.IO.Compression;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ZenroRo.ElitePI.DesignerV2.StorageProviders.Common;

namespace ZenroRo.ElitePI.DesignerV2.StorageProviders.Compressed;

/// <summary>
/// A design store in a zip archive.
/// </summary>
public class ZipArchiveFileSystemProvider : GeneralStorageProviderBase
{
    /// <summary>
    /// Opens the archive file: read only, or created (or opened) for writing.
    /// </summary>
    public ZipArchiveFileSystemProvider(string zipPath, ILoggerFactory loggerFactory, ZipArchiveStreamMode mode)
        : this(zipPath, mode == ZipArchiveStreamMode.ReadOnly
            ? new FileStream(zipPath, FileMode.Open, FileAccess.Read, FileShare.Read)
            : new FileStream(zipPath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None), mode, loggerFactory)
    {
    }

    private ZipArchiveFileSystemProvider(string zipPath, Stream zipStream, ZipArchiveStreamMode mode, ILoggerFactory loggerFactory)
        : base(zipPath, new ZipArchiveStreamImpl(Path.GetFileName(zipPath), zipStream, CompressionLevel.Optimal, mode, loggerFactory.CreateLogger<ZipArchiveStreamImpl>()), loggerFactory)
    {
    }

    /// <summary>
    /// A read-only store over an archive already open as a stream, such as an upload.
    /// </summary>
    public static ZipArchiveFileSystemProvider Create(Stream zipStream, IServiceProvider serviceProvider) =>
        new("upload.zip", zipStream, ZipArchiveStreamMode.ReadOnly, serviceProvider.GetRequiredService<ILoggerFactory>());
}
