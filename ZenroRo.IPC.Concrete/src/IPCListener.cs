/*
 * Connects to a local named pipe as a client and reads text lines from a pipe server, stopping the
 * host when the shutdown line arrives. When the server closes its end, the outer loop connects
 * again, so one listening task serves successive senders.
 */
using ZenroRo.IPC.Abstractions;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System.IO.Pipes;
namespace ZenroRo.IPC.Concrete;
public class IPCListener : IIPCListener
{
    private readonly ILogger<IPCListener> _logger;
    private readonly IHostApplicationLifetime hostApplicationLifetime;
    private const string SHUTDOWNMESSAGE = "shutdown";

    public IPCListener(ILogger<IPCListener> logger, IHostApplicationLifetime hostApplicationLifetime)
    {
        _logger = logger;
        this.hostApplicationLifetime = hostApplicationLifetime;
    }

    public Task StartListeningAsync(string pipeName, CancellationToken cancellationToken = default)
    {
        // Linking to ApplicationStopped also ends the loop once the host has stopped, even if the
        // caller never cancels.
        CancellationTokenSource cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, hostApplicationLifetime.ApplicationStopped);
        return Task.Run(async () =>
        {
            string? k;
            try
            {
                while (!cts.Token.IsCancellationRequested)
                {
                    using NamedPipeClientStream pipeClient = new(".",
                        pipeName, PipeDirection.In);

                    // Connect to the pipe or wait until the pipe is available.
                    await pipeClient.ConnectAsync(cts.Token);

                    _logger.LogInformation($"RPC pipe:{pipeName} ready.");
                    using StreamReader sr = new(pipeClient);
                    while (!cts.Token.IsCancellationRequested)
                    {
                        k = await sr.ReadLineAsync(cts.Token);
                        // A null line means the server closed the pipe; breaking out disposes this
                        // client and reconnects.
                        if (k == null)
                        {
                            break;
                        }
                        if(k == SHUTDOWNMESSAGE)
                        {
                            // This only requests the stop; reading continues until the linked
                            // token cancels the read.
                            hostApplicationLifetime.StopApplication();
                        }
                        _logger.LogInformation("Received from server: {0}", k);
                    }
                }

            }
            catch (Exception ex)
            {
                // A cancelled connect or read also lands here, so a normal shutdown is logged as
                // an error.
                _logger.LogError(ex, $"RPC {pipeName} Listener shutting down.");
            }
            return;
        }, cts.Token);
    }
}
