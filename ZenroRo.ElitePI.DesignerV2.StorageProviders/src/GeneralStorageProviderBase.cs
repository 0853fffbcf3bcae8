using System.Security.Cryptography;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using ZenroRo.ElitePI.DesignerV2.Abstractions.Storage;

namespace ZenroRo.ElitePI.DesignerV2.StorageProviders;

/// <summary>
/// A design store over a low-level file provider: finds the design file, hashes every file written
/// through it, and keeps the table of contents (<c>tocindex.json</c>) of those hashes.
/// </summary>
public abstract class GeneralStorageProviderBase : IFileReadWriteProvider
{
    private const string TOC_PATH = "tocindex.json";
    private const string DESIGN_EXTENSION = ".clt";

    private readonly ILowLevelProvider lowLevelProvider;
    private readonly ILogger logger;
    private readonly List<TOCTupleStreamInfo> writtenStreams = [];
    private bool disposedValue;

    /// <summary>
    /// The folder, archive or slot the store reads and writes.
    /// </summary>
    public string RootPath { get; }

    protected GeneralStorageProviderBase(string rootPath, ILowLevelProvider lowLevelProvider, ILoggerFactory loggerFactory)
    {
        RootPath = rootPath;
        this.lowLevelProvider = lowLevelProvider ?? throw new ArgumentNullException(nameof(lowLevelProvider));
        logger = loggerFactory.CreateLogger(GetType());
    }

    public WritePathTuple GetNormalizedPath(string ElitePath) => lowLevelProvider.GetNormalizedPath(ElitePath);

    public Task<Stream> GetReadOnlyStreamAsync(string elitepath, CancellationToken cancellationToken) =>
        lowLevelProvider.GetReadOnlyStreamAsync(elitepath, cancellationToken);

    /// <summary>
    /// The lowercase hex SHA-256 of one file's content.
    /// </summary>
    public async Task<string> GetHashAsync(string elitepath, CancellationToken cancellationToken)
    {
        using var stream = await lowLevelProvider.GetReadOnlyStreamAsync(elitepath, cancellationToken);
        return Convert.ToHexStringLower(await SHA256.HashDataAsync(stream, cancellationToken));
    }

    /// <summary>
    /// The design file: the one <c>.clt</c> file of the store, and its name.
    /// </summary>
    public async Task<(Stream, string)> GetDesignReadOnlyStreamAsync(CancellationToken cancellationToken)
    {
        var name = await ValidAsync(cancellationToken);
        return (await lowLevelProvider.GetReadOnlyStreamAsync(name, cancellationToken), name);
    }

    /// <summary>
    /// The name of the design file; a store without exactly one <c>.clt</c> file is no design.
    /// </summary>
    public async Task<string> ValidAsync(CancellationToken cancellationToken)
    {
        var designs = (await lowLevelProvider.GetDirectoryListingAsync(cancellationToken))
            .Where(x => x.EndsWith(DESIGN_EXTENSION, StringComparison.OrdinalIgnoreCase))
            .ToList();
        if (designs.Count != 1)
        {
            throw new FileNotFoundException($"'{RootPath}' holds {designs.Count} design files ({DESIGN_EXTENSION}), expected one");
        }
        return designs[0];
    }

    public Task<IReadOnlyList<string>> GetDirectoryListingAsync(CancellationToken cancellationToken) =>
        lowLevelProvider.GetDirectoryListingAsync(cancellationToken);

    public Task EraseAllContentAsync(CancellationToken cancellationToken)
    {
        writtenStreams.Clear();
        return lowLevelProvider.EraseAllContentAsync(cancellationToken);
    }

    /// <summary>
    /// A stream that writes the file and hashes what passes through it; the hash goes into the
    /// next table of contents once the stream is closed.
    /// </summary>
    public async Task<Stream> GetWritableStreamAsync(WritePathTuple normalizedpath, CancellationToken cancellationToken)
    {
        var target = await lowLevelProvider.GetWriteStreamAsync(normalizedpath, cancellationToken);
        var counter = new HashByteCounter();
        var hashAlgorithm = SHA256.Create();
        var counted = new CryptoStream(target, counter, CryptoStreamMode.Write);
        var hashed = new CryptoStream(counted, hashAlgorithm, CryptoStreamMode.Write);
        writtenStreams.RemoveAll(x => x.NormalizedPath == normalizedpath.NormalizedPath);
        writtenStreams.Add(new TOCTupleStreamInfo(normalizedpath.ElitePath, normalizedpath.NormalizedPath, normalizedpath.ProviderPath, normalizedpath.PhysicalPath, hashed)
        {
            HashAlgorithm = hashAlgorithm,
            HashByteCounter = counter,
        });
        return hashed;
    }

    public async Task WriteStreamAsync(WritePathTuple np, Stream sreard, CancellationToken cancellationToken)
    {
        using var target = await GetWritableStreamAsync(np, cancellationToken);
        await sreard.CopyToAsync(target, cancellationToken);
    }

    public Task DeleteItemAsync(WritePathTuple np, CancellationToken cancellationToken)
    {
        writtenStreams.RemoveAll(x => x.NormalizedPath == np.NormalizedPath);
        return lowLevelProvider.DeleteItemAsync(np, cancellationToken);
    }

    /// <summary>
    /// Writes the table of contents of every file written through this store.
    /// </summary>
    public Task WriteTOCFromHashStreamsAsync(CancellationToken cancellationToken)
    {
        var toc = writtenStreams.Select(x =>
        {
            // Closing the stream completes its hash, when the writer has not closed it already.
            x.Stream.Dispose();
            return new TOCTupleJson
            {
                ElitePath = x.ElitePath,
                NormalizedPath = x.NormalizedPath,
                ProviderPath = x.ProviderPath,
                ContentType = GetContentType(x.NormalizedPath),
                ContentLength = x.HashByteCounter?.ContentLength,
                Hash = x.HashAlgorithm?.Hash,
            };
        }).ToArray();
        return WriteTOCAsync(toc, cancellationToken);
    }

    public async Task WriteTOCAsync(TOCTupleJson[] b, CancellationToken cancellationToken)
    {
        logger.LogDebug("Writing {Count} entries to the table of contents of {Root}", b.Length, RootPath);
        using var stream = new MemoryStream(JsonSerializer.SerializeToUtf8Bytes(b));
        await lowLevelProvider.WriteStreamAsync(lowLevelProvider.GetNormalizedPath(TOC_PATH), stream, cancellationToken);
    }

    private static string GetContentType(string path) => Path.GetExtension(path).ToLowerInvariant() switch
    {
        ".jpg" or ".jpeg" => "image/jpeg",
        ".png" => "image/png",
        ".bmp" => "image/bmp",
        ".gif" => "image/gif",
        ".tga" => "image/x-tga",
        ".wmf" => "image/wmf",
        ".wmv" => "video/x-ms-wmv",
        ".avi" => "video/x-msvideo",
        ".mpg" => "video/mpeg",
        ".mp4" => "video/mp4",
        ".swf" => "application/x-shockwave-flash",
        ".ttf" => "font/ttf",
        ".clt" or ".ini" => "text/plain",
        _ => "application/octet-stream",
    };

    protected virtual void Dispose(bool disposing)
    {
        if (!disposedValue)
        {
            if (disposing)
            {
                writtenStreams.ForEach(x => x.Dispose());
                lowLevelProvider.Dispose();
            }
            disposedValue = true;
        }
    }

    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }
}
