using Microsoft.Extensions.Logging;
using ZenroRo.ElitePI.DesignerV2.Abstractions.Storage;

namespace ZenroRo.ElitePI.DesignerV2.StorageProviders.LocalFileSystem;

/// <summary>
/// A design store in a folder.
/// </summary>
public class LocalFileSystemProvider(string folder, ILoggerFactory loggerFactory)
    : GeneralStorageProviderBase(folder, new LocalFileSystemImpl(folder), loggerFactory)
{
}

/// <summary>
/// Files of a folder, named by their path below it with '/' between the parts.
/// </summary>
public class LocalFileSystemImpl : ILowLevelProvider
{
    private readonly string folder;

    public LocalFileSystemImpl(string folder)
    {
        this.folder = Path.GetFullPath(folder);
        Directory.CreateDirectory(this.folder);
    }

    private static string Normalize(string elitepath)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(elitepath);
        var path = PathCleaner.ReplaceFirst(elitepath, "~", "");
        if (path.Length >= 2 && path.StartsWith('"') && path.EndsWith('"'))
        {
            path = path[1..^1];
        }
        return path.Replace('\\', '/').TrimStart('/');
    }

    private string FullPath(string normalized)
    {
        var full = Path.GetFullPath(Path.Combine(folder, normalized));
        // A path that climbs out of the folder ("..") names no file of this store.
        if (!full.StartsWith(folder + Path.DirectorySeparatorChar, StringComparison.Ordinal))
        {
            throw new UnauthorizedAccessException($"'{normalized}' is outside the store");
        }
        return full;
    }

    public WritePathTuple GetNormalizedPath(string elitepath)
    {
        var normalized = Normalize(elitepath);
        return new WritePathTuple(elitepath, normalized, normalized, FullPath(normalized));
    }

    public Task<Stream> GetReadOnlyStreamAsync(string elitepath, CancellationToken cancellationToken)
    {
        var full = FullPath(Normalize(elitepath));
        if (!File.Exists(full))
        {
            throw new FileNotFoundException($"'{elitepath}' was not found in storage provider", full);
        }
        return Task.FromResult<Stream>(new FileStream(full, FileMode.Open, FileAccess.Read, FileShare.Read));
    }

    public Task<Stream> GetWriteStreamAsync(WritePathTuple normalizedpath, CancellationToken cancellationToken)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(normalizedpath.PhysicalPath)!);
        return Task.FromResult<Stream>(new FileStream(normalizedpath.PhysicalPath, FileMode.Create, FileAccess.Write, FileShare.None));
    }

    public Task<IReadOnlyList<string>> GetDirectoryListingAsync(CancellationToken cancellationToken) =>
        Task.FromResult<IReadOnlyList<string>>(Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories)
            .Select(x => Path.GetRelativePath(folder, x).Replace(Path.DirectorySeparatorChar, '/'))
            .ToList());

    public Task EraseAllContentAsync(CancellationToken cancellationToken)
    {
        foreach (var file in Directory.EnumerateFiles(folder))
        {
            File.Delete(file);
        }
        foreach (var directory in Directory.EnumerateDirectories(folder))
        {
            Directory.Delete(directory, recursive: true);
        }
        return Task.CompletedTask;
    }

    public async Task WriteStreamAsync(WritePathTuple normalizedpath, Stream sreard, CancellationToken cancellationToken)
    {
        using var target = await GetWriteStreamAsync(normalizedpath, cancellationToken);
        await sreard.CopyToAsync(target, cancellationToken);
    }

    public Task DeleteItemAsync(WritePathTuple normalizedpath, CancellationToken cancellationToken)
    {
        File.Delete(normalizedpath.PhysicalPath);
        return Task.CompletedTask;
    }

    public void Dispose()
    {
    }
}
