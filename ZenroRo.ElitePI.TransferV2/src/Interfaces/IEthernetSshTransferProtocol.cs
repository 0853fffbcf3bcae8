/*
 * Declares the asynchronous operations of an SSH-based transfer protocol. These cover sending and
 * receiving files with progress reporting, reading current parameters and refreshing the
 * connection. They also cover running a program and finding, copying, unzipping, deleting and
 * moving files or directories on the remote side. Every operation accepts a cancellation token.
 */
namespace ZenroRo.ElitePI.TransferV2.Interfaces
{
    public interface IEthernetSshTransferProtocol
    {
        Task SendFileAsync(string localFileName, string remoteFileName, ISendFileProgress sendFileProgress, CancellationToken cancellationToken);
        Task ReceiveFileAsync(string localFileName, string remoteFileName, IReceiveFileProgress sendFileProgress, CancellationToken cancellationToken);
        Task<IDisplayParameters> GetCurrentParamsAsync(CancellationToken cancellationToken);
        Task RefreshSshConnectionAsync(CancellationToken cancellationToken);
        Task RunProgramAsync(string fileName, string args, CancellationToken cancellationToken);
        Task<int> FindFilesAsync(string sourceFileName, string resultFileName, IEnumerable<string> folders, CancellationToken cancellationToken);
        Task CopyFilesAsync(string fileListFileName, string destination, CancellationToken cancellationToken);
        Task UnzipFileAsync(string fileName, string destination, bool restoreDirectories, CancellationToken cancellationToken);
        Task DeleteDirectoryAsync(string directory, CancellationToken cancellationToken);
        Task MoveDirectoryAsync(string source, string destination, CancellationToken cancellationToken);
    }
}
