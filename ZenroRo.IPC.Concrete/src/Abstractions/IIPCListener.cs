namespace ZenroRo.IPC.Abstractions;

/// <summary>
/// Listens on a named pipe for the control panel's messages to this program.
/// </summary>
public interface IIPCListener
{
    Task StartListeningAsync(string pipeName, CancellationToken cancellationToken = default);
}
