namespace ZenroRo.IPC.Abstractions;

/// <summary>
/// Sends messages over a named pipe to the program listening on it.
/// </summary>
public interface IIPCSender
{
    void SendShutdown(string pipeName);
}
