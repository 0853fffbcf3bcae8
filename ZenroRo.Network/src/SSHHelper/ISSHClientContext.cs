/*
 * Declares a disposable SSH session that runs shell and PowerShell commands, hands out the file
 * manager, the Elite path provider and the Elite Pi command objects, and can report or restore its
 * connection.
 */
using ZenroRo.Core.Tools;
using ZenroRo.Network.SSHHelper.ZenroRo.Network.SSHHelper.Elite2;
using Renci.SshNet;
using Renci.SshNet.Common;
using static System.Net.Mime.MediaTypeNames;

namespace ZenroRo.Network.SSHHelper;

public interface ISSHClientContext : IDisposable
{
    Task<IEliteRemotePathProvider> GetEliteRemotePathProviderAsync(CancellationToken cancellationToken);
    Task<ExecCommandResponse> ExecCommandAsync(string cmdtext, CancellationToken cancellationToken);
    Task<ExecCommandResponse> ExecPowershellCommandAsync(string commandscript, CancellationToken cancellationToken);
    Task<IElitePiCommands> GetElitePiCommandsAsync();
    /// <summary>
    /// The token has a default value, so callers may leave it out.
    /// </summary>
    Task<IFileManagerC> GetFileManagerAsync(CancellationToken cancellationToken = default);
    /// <summary>
    /// T must be a reference type because of the class constraint.
    /// </summary>
    T GetSSHClientForTestingOnly<T>() where T: class;
    Task<bool> IsConnectedAsync();
    Task<bool> ReConnectAsync(CancellationToken cancellationToken);
    void ThrowIfNotConnected(string nameof);
}
