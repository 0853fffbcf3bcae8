/*
 * Gives the storage layer file access inside one slot's folder on a remote machine reached through
 * an SSH client context. Each operation asks the context for a file manager and then reads,
 * writes, lists or deletes through it. normalizePath maps caller paths to "/<SlotName>/…" with
 * forward slashes. GetNormalizedPath wraps that mapping in a WritePathTuple, whose ProviderPath
 * the write and delete methods use, while the read method maps the raw path itself.
 */
using ZenroRo.ElitePI.DesignerV2.Abstractions.Storage;
using ZenroRo.ElitePI.DesignerV2.StorageProviders;
using ZenroRo.Network;
using ZenroRo.Network.SSHHelper;
using Microsoft.Extensions.Logging;

namespace ZenroRo.Elite.TotalClient.StorageProviders;

internal class RemoteFileSystemImpl
    : ILowLevelProvider, IDisposable
{
    #region Fields

    /// <summary>
    /// Used only as the first part of the combined path built in GetNormalizedPath.
    /// </summary>
    protected string Directorypath { get; set; } = ".";
    private bool disposedValue;
    private const char NONWINDOWSDIRSEP = '/';
    private const char WINDOWSDIRSEP = '\\';
    private readonly ISSHClientContext sshclient;
    private readonly Elite.TotalClient.Slot slot;
    private readonly ILogger<RemoteFileSystemImpl> logger;

    #endregion Fields

    #region Constructors

    public RemoteFileSystemImpl(ISSHClientContext sshclient, Elite.TotalClient.Slot slot, ILogger<RemoteFileSystemImpl> logger)
    {
        this.sshclient = sshclient;
        this.slot = slot ?? throw new ArgumentNullException(nameof(slot));
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }



    #endregion Constructors

    #region Methods

    /// <summary>
    /// Throws for null, empty or whitespace input. After PathCleaner.ReplaceFirst is applied for
    /// "~", backslashes become forward slashes and "/&lt;SlotName&gt;/" is put in front; for
    /// example, slot "S1" and "data\a.txt" give "/S1/data/a.txt".
    /// </summary>
    protected string normalizePath(string elitepath)
    {
        if (string.IsNullOrWhiteSpace(elitepath))
        {
            throw new ArgumentException($"'{nameof(elitepath)}' cannot be null or whitespace.", nameof(elitepath));
        }

        string tmppath = PathCleaner.ReplaceFirst(elitepath, "~", "");
        tmppath = tmppath.Replace(NONWINDOWSDIRSEP, NONWINDOWSDIRSEP);
        tmppath = tmppath.Replace(WINDOWSDIRSEP, NONWINDOWSDIRSEP);
        return $"{NONWINDOWSDIRSEP}{slot.SlotName}{NONWINDOWSDIRSEP}{tmppath}";
    }

    public async Task<Stream> GetWriteStreamAsync(WritePathTuple normalizedpath, CancellationToken cancellationToken)
    {
        IFileManagerC writemanager = await sshclient.GetFileManagerAsync();
        Stream uploadStream =
        await writemanager.CreateFileStreamAsync(normalizedpath.ProviderPath, cancellationToken);

        return uploadStream;
    }


    public async Task<Stream> GetReadOnlyStreamAsync(string elitepath, CancellationToken cancellationToken)
    {
        try
        {
            IFileManagerC readmanager = await sshclient.GetFileManagerAsync();
            string sftp_filename = normalizePath(elitepath);

            // Checking first turns a missing remote file into a FileNotFoundException that names
            // both the caller's path and the mapped remote path.
            bool sftp_filexists = await readmanager.FileExistsAsync(sftp_filename, cancellationToken);

            if (!sftp_filexists)
                throw new FileNotFoundException($"File {elitepath} not found at remote location {sftp_filename}");

            return await readmanager.ReadFileAsync(sftp_filename, cancellationToken);
        }
        catch (System.IO.FileNotFoundException)
        {
            // Missing files are rethrown without logging; every other failure, including an
            // invalid path rejected by normalizePath, is logged with the caller's path and then
            // rethrown.
            throw;
        }
        catch (Exception e)
        {
            logger.LogError(e, $"Error getting read only stream for {elitepath}");
            throw;
        }


    }

    public async Task<IReadOnlyList<string>> GetDirectoryListingAsync(CancellationToken cancellationToken)
    {
        IFileManagerC readmanager = await
                    sshclient.GetFileManagerAsync();

        // Lists only the top level of the slot folder and returns each entry's
        // WindowsPathRelative, so the contents of subfolders are not included.
        IReadOnlyList<RemoteDirectoryTuple> rnt =
        await readmanager.ListDirectoryAsync("/" + slot.SlotName + "/", SearchOption.TopDirectoryOnly, cancellationToken);

        return rnt.Select(x => x.WindowsPathRelative).ToList();
    }

    /// <summary>
    /// No resources are held, so disposing only sets the flag that makes later calls do nothing.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!disposedValue)
        {
            if (disposing)
            {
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

    public WritePathTuple GetNormalizedPath(string elitepath)
    {
        if (elitepath == null)
        {
            throw new ArgumentNullException(nameof(elitepath));
        }
        string providerPath = normalizePath(elitepath);

        // The prefix path is the same string as the provider path. Because the provider path
        // starts with "/", Path.Combine treats it as rooted and discards Directorypath, so the
        // fourth value equals it as well, for example "/S1/a.txt".
        string PrefixPath = providerPath;
        string tmps = Path.Combine(Directorypath, PrefixPath);
        WritePathTuple writePathTuple = new WritePathTuple(elitepath, providerPath, PrefixPath, tmps);
        return writePathTuple;

    }

    public async Task EraseAllContentAsync(CancellationToken cancellationToken)
    {

        IFileManagerC writemanager = await sshclient.GetFileManagerAsync();
        // Walks the slot folder recursively and deletes files only; the folders themselves remain,
        // now empty.
        IReadOnlyList<RemoteDirectoryTuple> dir = await
        writemanager.ListDirectoryAsync("/" + slot.SlotName + "/", SearchOption.AllDirectories, cancellationToken);
        foreach (RemoteDirectoryTuple item in dir)
        {
            if (item.IsDirectory)
            {
                continue;
            }
            await writemanager.DeleteFileAsync(item.SftpPathAbsolute, cancellationToken);
        }
    }

    public async Task WriteStreamAsync(WritePathTuple normalizedpath, Stream sreard, CancellationToken cancellationToken)
    {
        IFileManagerC filemanager = await sshclient.GetFileManagerAsync();

        // Writes the stream's content to the tuple's ProviderPath, so the tuple should come from
        // GetNormalizedPath.
        await filemanager.CreateFileAsync(sreard, normalizedpath.ProviderPath, cancellationToken);
    }

    public async Task DeleteItemAsync(WritePathTuple normalizedpath, CancellationToken cancellationToken)
    {
        IFileManagerC filemanager = await sshclient.GetFileManagerAsync();

        await filemanager.DeleteFileAsync(normalizedpath.ProviderPath, cancellationToken);
    }


    #endregion Methods
}
