/*
 * Provides SFTP file operations (directory creation, upload, download, listing, deletion and
 * existence checks) over the connection described by an SSHClientContextRenci. InitializeAsync
 * must run first: it creates the SftpClient and connects with retries, and every other member
 * relies on that client. Uploads first create any missing parent folders one level at a time.
 * Downloads copy the remote file into a self-deleting temporary local file. Listings filter out
 * fixed names and map each entry to a RemoteDirectoryTuple built from the context's remote working
 * directory.
 */
namespace ZenroRo.Network.SSHHelper.RenciImpl;

using global::ZenroRo.Core.Tools.Platforms;
using ZenroRo.Network;

using Microsoft.Extensions.Logging;

using Polly;
using Polly.Retry;

using Renci.SshNet;
using Renci.SshNet.Common;
using Renci.SshNet.Sftp;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// For contents we have to handle to delete it first
/// </summary>
public class FileManagerCRenci : IFileManagerCWithDospose
{
    /// <summary>
    /// Input paths may use either separator, but every path this class builds uses '/'.
    /// </summary>
    private const char NONWINDOWSDIRSEP = '/';

    private const char WINDOWSDIRSEP = '\\';

    private bool disposedValue;

    private SftpClient? sftp;

    private readonly ILogger<FileManagerCRenci> logger;

    /// <summary>
    /// Compared case-insensitively and dropped at every listing level; removing "." and ".." also
    /// keeps the recursive walk from looping.
    /// </summary>
    private readonly string[] ignoredirs = [".", "..", "agents", "vplayer", "fplayer"];

    /// <summary>
    /// Supplies the ConnectionInfo for the SFTP client and the path provider that
    /// ListDirectoryAsync asks for the remote working directory.
    /// </summary>
    private SSHClientContextRenci sSHClientWrapper { get; init; }

    public FileManagerCRenci(SSHClientContextRenci sSHClientWrapper, ILogger<FileManagerCRenci> logger)
    {
        this.sSHClientWrapper = sSHClientWrapper ?? throw new ArgumentNullException(nameof(sSHClientWrapper));
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <summary>
    /// Connect failures from NotSupportedException or SshException are retried up to 5 times (6
    /// attempts), with exponential delays starting at 5 s, nominally 5, 10, 20, 40 and 80 s before
    /// jitter; other exceptions and cancellation end the attempts at once.
    /// </summary>
    internal async Task InitializeAsync(CancellationToken cancelationToken)
    {
        RetryStrategyOptions retryStrategyOptions = new RetryStrategyOptions
        {
            ShouldHandle = new PredicateBuilder().Handle<NotSupportedException>().Handle<SshException>(),
            BackoffType = DelayBackoffType.Exponential,
            UseJitter = true, // Adds a random factor to the delay
            MaxRetryAttempts = 5,
            Delay = TimeSpan.FromSeconds(5),
            OnRetry = context =>
            {
                logger.LogDebug($"Retry {context.AttemptNumber} of {context} due to {context.Outcome.Exception?.Message}.");

                return ValueTask.CompletedTask;
            }
        };

        // Configure all policies you want to be placed/combined on the pipeline
        ResiliencePipeline pipeline = new ResiliencePipelineBuilder().AddRetry(retryStrategyOptions).Build();

        // Create SFTP client and connect to server.
        this.sftp = new SftpClient(this.sSHClientWrapper.ConnectionInfo);

        // Applies to each SFTP request made on this client, not to the connect retries above.
        this.sftp.OperationTimeout = TimeSpan.FromSeconds(15);

        await pipeline.ExecuteAsync(async (token) =>
        {
            await this.sftp.ConnectAsync(token);
        }, cancelationToken);

        // Subscribed only after connecting, so errors raised during the connect attempts are not
        // logged here.
        this.sftp.ErrorOccurred += (sender, e) =>
        {
            this.logger.LogDebug(e.Exception, $"SFTP ErrorOccurred {e.Exception}");
            return;
        };
    }

    /// <summary>
    /// Runs synchronously and returns a completed task. Example: "a\\b" has no leading separator,
    /// so root is empty and "a", then "a/b", are checked and created as needed.
    /// </summary>
    public Task CreateEntirePathIfNotExistsAsync(string directorypath, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(this.sftp);

        if (!this.sftp.Exists(directorypath))
        {
            // Splits on either separator and keeps a leading root, so a path like "/a/b" becomes
            // "/a" then "/a/b".
            string[] subPaths = directorypath.Split(new[] { NONWINDOWSDIRSEP, WINDOWSDIRSEP }, StringSplitOptions.RemoveEmptyEntries);
            // A leading backslash also yields the root "/", so "\\a\\b" creates "/a" then "/a/b".
            string root = directorypath.StartsWith(NONWINDOWSDIRSEP) || directorypath.StartsWith(WINDOWSDIRSEP) ? NONWINDOWSDIRSEP.ToString() : string.Empty;
            for (int i = 0; i < subPaths.Length; i++)
            {
                string currentDirectory = root + string.Join(NONWINDOWSDIRSEP, subPaths.Take(i + 1));
                if (!this.sftp.Exists(currentDirectory))
                {
                    this.sftp.CreateDirectory(currentDirectory);
                }
            }
        }

        return Task.CompletedTask;
    }

    public async Task CreateFileAsync(Stream content, string filepath, CancellationToken cancellationToken)
    {
        // Parent folders are created before the upload, since the file cannot be written into a
        // missing folder.
        await this.CreateEntirePathIfNotExistsAsync(filepath.GetDirectoryName(), cancellationToken);

        ArgumentNullException.ThrowIfNull(this.sftp);
        this.sftp.UploadFile(content, filepath);
    }

    /// <summary>
    /// Any existing file is deleted first so the returned stream starts on an empty file; the
    /// caller owns the stream and must dispose it.
    /// </summary>
    public async Task<Stream> CreateFileStreamAsync(string filepath, CancellationToken cancellationToken)
    {
        await this.CreateEntirePathIfNotExistsAsync(filepath.GetDirectoryName(), cancellationToken);

        ArgumentNullException.ThrowIfNull(this.sftp);

        if (this.sftp.Exists(filepath))
        {
            this.sftp.DeleteFile(filepath);
        }

        return this.sftp.Create(filepath);
    }

    /// <summary>
    /// https://stackoverflow.com/questions/58239572/how-to-list-all-subfolders-of-a-sftp-server-with-ssh-net
    /// </summary>
    private async Task<IReadOnlyList<ISftpFile>> _ListDirectoryAsync(string path)
    {
        // Adapts the SSH.NET Begin/End listing pair into a Task; no cancellation token reaches the
        // request.
        IEnumerable<ISftpFile> done = await Task.Factory.FromAsync<IEnumerable<ISftpFile>>(
            (callback, stateObject) => this.sftp!.BeginListDirectory(path, callback, stateObject),
            this.sftp!.EndListDirectory,
            null);
        return done.ToList();
    }

    /// <summary>
    /// Requires a path that starts and ends with a separator: "/data/" is accepted, "/data" throws
    /// ArgumentException.
    /// </summary>
    public async Task<IReadOnlyList<RemoteDirectoryTuple>> ListDirectoryAsync(string directorypath, SearchOption searchOption, CancellationToken cancellationToken)
    {
        // Because AllDirectories is rejected here, the recursive overload below is reached only
        // with TopDirectoryOnly from this method and lists a single folder.
        if (searchOption == SearchOption.AllDirectories)
        {
            // Only this option walks subfolders below, to a fixed depth.
            throw new NotImplementedException("Renci V3 Not Support by SBridge");
        }

        if (string.IsNullOrWhiteSpace(directorypath))
        {
            throw new ArgumentException($"'{nameof(directorypath)}' cannot be null or whitespace.", nameof(directorypath));
        }

        if (!((directorypath.StartsWith(NONWINDOWSDIRSEP) || directorypath.StartsWith(WINDOWSDIRSEP))
          && (directorypath.EndsWith(NONWINDOWSDIRSEP) || directorypath.EndsWith(WINDOWSDIRSEP))))
        {
            throw new ArgumentException($"'{nameof(directorypath)}' Must have directory separators in the start and end", nameof(directorypath));
        }

        // With AllDirectories, walks at most ten levels below the starting folder, so deeper
        // entries are left out; TopDirectoryOnly lists the folder itself.
        IReadOnlyList<ISftpFile> list = await this.ListDirectoryAsync(directorypath, searchOption, 0, 10);
        string workingdirectory = await (await this.sSHClientWrapper.GetEliteRemotePathProviderAsync(cancellationToken)).GetWorkingDirectoryAsync();
        return list.Select(x =>
        {
            // Drops the leading separator so Path.Combine does not treat the entry as rooted.
            // Example: working directory "/home/u" and entry "/data/f.txt" give
            // "/home/u/data/f.txt".
            string fullpath = Path.Combine(workingdirectory, cleanpath(x.FullName)[1..] ?? "");
            // With "/data/" and the same working directory this gives "/home/u/data/", the base
            // that the local-style relative path is computed against.
            string basepath = Path.Combine(workingdirectory, directorypath[1..]);
            return new RemoteDirectoryTuple(x.FullName,
                PlatformSanitizer.GetRelativePath(directorypath, x.FullName),
                PlatformSanitizer.GetRelativePath(basepath, fullpath),
                fullpath,
                x.IsDirectory);
        })
            .ToList();
    }

    /// <summary>
    /// On Linux both separator chars are '/', so nothing changes; on Windows '/' becomes '\\'.
    /// </summary>
    private static string cleanpath(string path) => path.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);

    /// <summary>
    /// Depth-first: a folder's own entries come first, then each subfolder's entries in listing
    /// order, recursing while level is below maxlevel, so levels 0 through maxlevel can appear.
    /// </summary>
    private async Task<IReadOnlyList<ISftpFile>> ListDirectoryAsync(string filepath, SearchOption searchOption, int level, int maxlevel)
    {
        List<ISftpFile> files = new List<ISftpFile>();

        List<ISftpFile> curFiles = (await this._ListDirectoryAsync(filepath)).Where(x => !this.ignoredirs.Contains(x.Name, StringComparer.OrdinalIgnoreCase)).ToList();
        files.AddRange(curFiles);

        if (level < maxlevel && searchOption == SearchOption.AllDirectories)
        {
            foreach (ISftpFile item in curFiles.Where(c => c.IsDirectory))
            {
                files.AddRange(await this.ListDirectoryAsync(item.FullName, searchOption, level + 1, maxlevel));
            }
        }

        return files;
    }

    /// <summary>
    /// Copy file from remote server over the network to local file and return that stream
    /// </summary>
    public async Task<Stream> ReadFileAsync(string filepath, CancellationToken cancellationToken)
    {
        // Only SshException becomes FileNotFoundException; an uninitialized client or local IO
        // failures propagate unchanged.
        try
        {
            ArgumentNullException.ThrowIfNull(this.sftp);
            using SftpFileStream temp = await this.sftp.OpenAsync(filepath, FileMode.Open, FileAccess.Read, cancellationToken);
            // Appended directly to a GUID, giving names such as "<guid>download.cache" in the temp
            // folder.
            string localFileExtension = "download.cache";
            string localFileName = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + localFileExtension); // Create a temporary file path
            // Create or overwrite the local file
            FileStream fs = new FileStream(localFileName, FileMode.Create, FileAccess.ReadWrite, FileShare.Read | FileShare.Write | FileShare.Delete, 4096, FileOptions.DeleteOnClose);
            // Copy the contents of the remote file to the local file
            await temp.CopyToAsync(fs, cancellationToken);
            // Rewound after the copy so the caller reads from the start; disposing the returned
            // stream deletes the temp file.
            fs.Position = 0;

            return fs;
        }
        catch (SshException ex)
        {
            throw new FileNotFoundException($"Failed to read file {filepath}", ex);
        }
    }

    /// <summary>
    /// Runs synchronously; errors from the server surface as exceptions thrown from this call
    /// rather than from the returned task.
    /// </summary>
    public Task DeleteFileAsync(string remotefilepath, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(this.sftp);

        this.sftp.DeleteFile(remotefilepath);

        return Task.CompletedTask;
    }

    public Task DeleteDirectoryAsync(string remotefilepath, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(this.sftp);

        this.sftp.DeleteDirectory(remotefilepath);

        return Task.CompletedTask;
    }

    public Task<bool> FileExistsAsync(string remotefilepath, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(this.sftp);

        return Task.FromResult(this.sftp.Exists(remotefilepath));
    }

    /// <summary>
    /// Clears the field before disconnecting, so any later call fails the null check instead of
    /// using a closed client; disposedValue makes repeat calls do nothing.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!this.disposedValue)
        {
            if (disposing)
            {
                var temp = this.sftp;
                this.sftp = null;
                temp?.Disconnect();
                temp?.Dispose();
            }

            this.disposedValue = true;
        }
    }

    public void Dispose()
    {
        // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
        this.Dispose(disposing: true);
        // No finalizer is declared here; this only matters for derived types that add one.
        GC.SuppressFinalize(this);
    }
}
