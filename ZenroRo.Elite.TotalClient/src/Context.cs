/*
 * Owns one SSH connection and the two command sets built on it. OnInitializedAsync must run after
 * construction. It opens the SSH client through the factory taken from the service provider, then
 * builds CommandSet1 and CommandSet2 around that client, so both stay null until then. Each
 * command set receives this context and the logger factory. Dispose releases the client and both
 * sets, and repeated calls do nothing.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.DependencyInjection;

using ZenroRo.Network.SSHHelper;

namespace ZenroRo.Elite.TotalClient;

public class Context
    : IContext, IDisposable
{
    private readonly ILoggerFactory loggerFactory;
    private readonly ISSHClientContextFactory sSHClientContextFactory;
    private readonly IServiceProvider serviceProvider;
    private readonly ConnectionInfo connectionInfo;
    private ISSHClientContext? sshclient;
    private bool disposedValue;
    private readonly ILogger<Context> logger;

    /// <summary>
    /// Throws ArgumentNullException on any null argument, and GetRequiredService throws if no
    /// ISSHClientContextFactory is registered.
    /// </summary>
    internal Context(ILoggerFactory loggerFactory, IServiceProvider serviceProvider, ConnectionInfo connectionInfo)
    {
        this.loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));
        this.serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
        this.connectionInfo = connectionInfo ?? throw new ArgumentNullException(nameof(connectionInfo));

        sSHClientContextFactory = serviceProvider.GetRequiredService<ISSHClientContextFactory>();
        logger = this.loggerFactory.CreateLogger<Context>();
    }

    public ICommandSet1Dispose? CommandSet1 { get; private set; }
    public ICommandSet2Dispose? CommandSet2 { get; private set; }

    /// <summary>
    /// The explicit interface members expose the same instances through the types IContext
    /// declares.
    /// </summary>
    ICommandSet1? IContext.CommandSet1 => CommandSet1;
    ICommandSet2? IContext.CommandSet2 => CommandSet2;

    internal async Task OnInitializedAsync(CancellationToken cancellationToken)
    {
        await ConnectSSH(cancellationToken);
    }

    private async Task ConnectSSH(CancellationToken cancellationToken)
    {
        try
        {
            sshclient = await sSHClientContextFactory.CreateAsync(connectionInfo.Address, connectionInfo.Port, cancellationToken);
            await OnSSHConnectionChangedAsync();
        }
        catch (Exception ex)
        {
            // A failure is logged at debug level and rethrown, so the caller of OnInitializedAsync
            // sees the original exception.
            logger.LogDebug(ex, "Failed to create SSH Connection");
            throw;
        }
    }

    /// <summary>
    /// Returns false rather than throwing when no connection has been created yet.
    /// </summary>
    public async Task<bool> IsConnectedAsync()
    {
        var ret = false;

        if (sshclient != null)
        {
            ret = await sshclient.IsConnectedAsync();
        }

        return ret;
    }

    private Task OnSSHConnectionChangedAsync()
    {
        // Each set is disposed before it is replaced, so a reconnect does not keep sets bound to
        // the old client. sshclient is non-null here because the only caller runs this after
        // CreateAsync returns.
        CommandSet1?.Dispose();
        CommandSet1 = _CommandSet1.Create(sshclient!, this, loggerFactory);
        CommandSet2?.Dispose();
        CommandSet2 = _CommandSet2.Create(sshclient!, this, loggerFactory);

        return Task.CompletedTask;
    }

    protected virtual void Dispose(bool disposing)
    {
        if (!disposedValue)
        {
            if (disposing)
            {
                sshclient?.Dispose();
                CommandSet1?.Dispose();
                CommandSet2?.Dispose();
            }

            disposedValue = true;
        }
    }

    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }
}
