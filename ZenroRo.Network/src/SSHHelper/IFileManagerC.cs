/*
 * Declares asynchronous operations on remote files: writing a file from a stream, opening a
 * writable stream, reading a file as a stream, deleting a file or directory, checking existence
 * and listing a directory. Every method takes a cancellation token so the caller can stop the
 * work.
 */
using Polly;
using Renci.SshNet;
using Renci.SshNet.Common;
using Renci.SshNet.Sftp;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace ZenroRo.Network.SSHHelper
{
    public interface IFileManagerC
    {
        Task CreateFileAsync(Stream content, string filepath, CancellationToken cancellationToken);
        Task<Stream> CreateFileStreamAsync(string filepath, CancellationToken cancellationToken);
        Task DeleteDirectoryAsync(string remotefilepath, CancellationToken cancellationToken);
        Task DeleteFileAsync(string remotefilepath, CancellationToken cancellationToken);
        Task<bool> FileExistsAsync(string remotefilepath, CancellationToken cancellationToken);
        /// <summary>
        /// The searchOption value picks a top-level or recursive listing, and the entries come back
        /// as a read-only list of RemoteDirectoryTuple.
        /// </summary>
        Task<IReadOnlyList<RemoteDirectoryTuple>> ListDirectoryAsync(string directorypath, SearchOption searchOption, CancellationToken cancellationToken);
            Task<Stream> ReadFileAsync(string filepath, CancellationToken cancellationToken);
    }
}
