using ZenroRo.IPC.Abstractions;
using Microsoft.Extensions.Logging;
using System.IO.Pipes;

namespace ZenroRo.IPC.Concrete;
public class IPCSender : IIPCSender
{
    private readonly ILogger<IPCSender> _logger;
    private const string SHUTDOWNMESSAGE = "shutdown";

    public IPCSender(ILogger<IPCSender> logger)
    {
        _logger = logger;
    }

    public void SendShutdown(string pipeName)
    {
        // Create a pipe server.
        using NamedPipeServerStream pipeServer = new(pipeName, PipeDirection.Out);
        _logger.LogInformation("NamedPipeServerStream object created.");

        // Wait for a connection
        _logger.LogInformation("Waiting for client connection...");
        // WaitForConnection cannot be cancelled, so it runs on a separate task and the wait gives
        // up after 30 seconds.
        if (!Task.Run(pipeServer.WaitForConnection).Wait(TimeSpan.FromSeconds(30)))
        {
            _logger.LogWarning("Timeout waiting for client connection.");
            return;
        }
        _logger.LogInformation("Client connected.");

        try
        {
            // Send the shutdown message to the client process.
            using StreamWriter sw = new(pipeServer);
            // AutoFlush sends the line right away, before the pipe is closed.
            sw.AutoFlush = true;
            sw.WriteLine(SHUTDOWNMESSAGE);
        }
        // Catch the IOException that is raised if the pipe is broken
        // or disconnected.
        catch (IOException e)
        {
            _logger.LogError("ERROR: {0}", e.Message);
        }
    }
}
