/*
 * Stores and reads named items inside one zip archive built on a stream the caller supplies. Raw
 * paths pass through normalizePath, and GetNormalizedPath wraps the result in a WritePathTuple.
 * The write and delete methods match that tuple against entry names, while reads normalize the raw
 * path themselves. Writes delete any entries with the same name before creating a new one. Reads
 * run one at a time behind a one-slot semaphore and return a separate copy of the entry, held in
 * memory or in a temporary file.
 */
using System.IO.Compression;
using Microsoft.Extensions.Logging;
using ZenroRo.ElitePI.DesignerV2.Abstractions.Storage;
using ZenroRo.ElitePI.DesignerV2.StorageProviders;

namespace ZenroRo.ElitePI.DesignerV2.StorageProviders.Common;

/// <summary>
/// Chooses how the archive is opened; Read and Create are aliases with the same values as ReadOnly
/// and WritingWithLimitedReading.
/// </summary>
public enum ZipArchiveStreamMode
{
    ReadOnly, //all reads are permitted, no writing
    WritingWithLimitedReading, // writing and limited reading
    Read = ReadOnly,
    Create = WritingWithLimitedReading,
}

public class ZipArchiveStreamImpl : ILowLevelProvider, IDisposable
{
    internal List<TOCTupleStreamInfo> TOCWithStreams = new List<TOCTupleStreamInfo>();
    private bool disposedValue;
    private readonly Stream ZipStream;
    private readonly ZipArchive zipArchive;

    private const char NONWINDOWSDIRSEP = '/';
    private const char WINDOWSDIRSEP = '\\';
    const int MAX_SIZE_ZIPITEM_STORE_IN_MEMORY = 100_000_000;
    private readonly string ZipArchiveName;
    /// <summary>
    /// With a count of one, at most one GetReadOnlyStreamAsync call works on the archive at a time;
    /// the write methods do not take it.
    /// </summary>
    private readonly SemaphoreSlim SemaphoreSlimLimitConcurrentReadsFromZips = new SemaphoreSlim(1);
    private readonly CompressionLevel compressionLevel;
    private readonly ILogger<ZipArchiveStreamImpl> logger;

    public ZipArchiveStreamImpl(string ziparchivename, Stream zipstream, CompressionLevel compressionLevel, ZipArchiveStreamMode zipArchiveStreamMode, ILogger<ZipArchiveStreamImpl> logger)
    {
        ZipStream = zipstream;
        // Only ReadOnly opens ZipArchiveMode.Read and every other value opens Update, which needs
        // a readable, writable, seekable stream; CreateEntry and Delete throw in Read mode.
        zipArchive = new ZipArchive(ZipStream, zipArchiveStreamMode == ZipArchiveStreamMode.ReadOnly ? ZipArchiveMode.Read : ZipArchiveMode.Update);
        ZipArchiveName = ziparchivename;
        this.compressionLevel = compressionLevel;
        this.logger = logger ?? throw new ArgumentNullException("logger");
    }
    protected string normalizePath(string elitepath)
    {
        if (string.IsNullOrWhiteSpace(elitepath))
        {
            throw new ArgumentException($"'{nameof(elitepath)}' cannot be null or whitespace.", nameof(elitepath));
        }

        var q0 = PathCleaner.ReplaceFirst(elitepath, "~", "");
        // Quotes are removed only when the string both starts and ends with one, so "\"a.txt\""
        // becomes a.txt while "\"a.txt" is kept as is.
        if (q0.StartsWith("\"") && q0.EndsWith("\""))
            q0 = q0[1..^1];

        // Both separator styles become the running platform's separator, so x/y\z turns into x\y\z
        // on Windows and x/y/z elsewhere.
        q0 = q0.Replace(NONWINDOWSDIRSEP, Path.DirectorySeparatorChar);
        q0 = q0.Replace(WINDOWSDIRSEP, Path.DirectorySeparatorChar);
        return q0;
    }

    public Task<Stream> GetWriteStreamAsync(WritePathTuple pathtuple, CancellationToken cancellationToken)
    {
        // An archive can hold several entries with one name, so all of them are deleted first and
        // the new entry is then the only one with this name.
        var entryToRemove = zipArchive.Entries.Where(x => x.FullName == pathtuple.ProviderPath).ToList();
        entryToRemove.ForEach(x => x.Delete());

        // The caller owns the returned entry stream and must dispose it to finish writing the
        // entry.
        return Task.FromResult(zipArchive.CreateEntry(pathtuple.ProviderPath, compressionLevel).Open());
    }

    public WritePathTuple GetNormalizedPath(string elitepath)
    {
        if (elitepath is null)
            throw new ArgumentNullException(nameof(elitepath));

        var pe = normalizePath(elitepath);
        var cfn = pe;
        // The last tuple value joins the archive name and the normalized path with a semicolon,
        // e.g. pack.zip;docs/a.txt.
        var cs = ZipArchiveName + ";" + cfn;
        return new WritePathTuple(elitepath, pe, cfn, cs);
    }

    public async Task<Stream> GetReadOnlyStreamAsync(string elitepath, CancellationToken cancellationToken)
    {
        await SemaphoreSlimLimitConcurrentReadsFromZips.WaitAsync();

        try
        {
            var ps = normalizePath(elitepath);

            var pathslist = new List<string>()
            {
                        Path.Combine(ps),
            };

            // With pathslist holding one candidate, bestpath is that path when an entry has
            // exactly that name, and null otherwise.
            var found = zipArchive.Entries.Select(x => x.FullName).Distinct().ToHashSet();
            string? bestpath = pathslist.Where(found.Contains).FirstOrDefault();
            if (bestpath is null)
            {
                bestpath = pathslist.First();
                var fnf = new FileNotFoundException("'" + bestpath + "' was not found in storage provider");
                logger.LogError(fnf, fnf.Message);
                throw fnf;
            }
            // When several entries share the name, the one with the latest LastWriteTime is read.
            var chosenfile = zipArchive.Entries.OrderByDescending(x => x.LastWriteTime).Where(x => x.FullName == bestpath).First();
            // Length is the uncompressed size: entries under 100,000,000 bytes are buffered in
            // memory, and larger ones are copied to a temporary file.
            if (chosenfile.Length < MAX_SIZE_ZIPITEM_STORE_IN_MEMORY)
            {
                var ms = new MemoryStream();
                using (var zs = chosenfile.Open())
                {
                    await zs.CopyToAsync(ms);
                }
                // The stream is rewound so the caller reads from the start.
                ms.Position = 0;
                return ms;
            }
            else
            {
                string tempFilePath = Path.GetTempFileName();
                using (var fileStream = new FileStream(tempFilePath, FileMode.Create, FileAccess.ReadWrite, FileShare.None, 4096, true))
                {
                    using (var zs = chosenfile.Open()) // this is the stream from the ZIP entry
                    {
                        await zs.CopyToAsync(fileStream); // Writing into temp file
                    }
                }
                // The copy is reopened read-only with DeleteOnClose, so the temporary file is
                // removed when the caller disposes the returned stream.
                return new FileStream(tempFilePath, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, FileOptions.DeleteOnClose);
            }
        }
        finally
        {
            // Releasing in finally means a missing entry or a failed copy does not block later
            // reads.
            SemaphoreSlimLimitConcurrentReadsFromZips.Release();
        }
    }

    protected virtual void Dispose(bool disposing)
    {
        if (!disposedValue)
        {
            if (disposing)
            {
                // The archive is disposed before the stream, because in Update mode disposing it
                // writes pending entries and the directory into that stream.
                zipArchive.Dispose();
                ZipStream.Dispose();
            }

            disposedValue = true;
        }
    }

    public void Dispose()
    {
        // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }

    public Task<IReadOnlyList<string>> GetDirectoryListingAsync(CancellationToken cancellationToken)
    {
        return Task.FromResult<IReadOnlyList<string>>(zipArchive.Entries.Select(x => x.FullName).ToList());
    }

    public Task EraseAllContentAsync(CancellationToken cancellationToken)
    {
        // Entries are deleted from a snapshot copy, so the archive's collection is not changed
        // mid-enumeration.
        foreach (var e in zipArchive.Entries.ToList())
        {
            e.Delete();
        }
        return Task.CompletedTask;
    }

    /// <summary>
    /// Follows the same replace-then-create steps as GetWriteStreamAsync, but copies sreard from
    /// its current position and closes the entry itself; sreard stays open.
    /// </summary>
    public async Task WriteStreamAsync(WritePathTuple normalizedpath, Stream sreard, CancellationToken cancellationToken)
    {
        var entryToRemove = zipArchive.Entries.Where(x => x.FullName == normalizedpath.ProviderPath).ToList();
        entryToRemove.ForEach(x => x.Delete());
        var sqs = zipArchive.CreateEntry(normalizedpath.ProviderPath, compressionLevel);
        using (var stream = sqs.Open())
        {
            await sreard.CopyToAsync(stream);
        }
    }

    public Task DeleteItemAsync(WritePathTuple normalizedpath, CancellationToken cancellationToken)
    {
        // Removes every entry with this exact name; a name that is not present is not an error.
        zipArchive.Entries.Where(x => x.FullName == normalizedpath.ProviderPath).ToList().ForEach(x => x.Delete());
        return Task.CompletedTask;
    }
}
