/*
 * Builds connected SSH client contexts for an IP address and port, authenticating as a fixed user
 * with a private key from a PEM stream. CreateAsync supplies default retry options; the other two
 * methods take caller-supplied options. All paths go through CreateAsyncRenci, which builds the
 * ConnectionInfo, hands the options to SSHClientContextRenci and awaits its InitializeAsync before
 * returning the context.
 */
namespace ZenroRo.Network.SSHHelper.RenciImpl;

using ZenroRo.Network;

using Microsoft.Extensions.Logging;

using Polly;
using Polly.Retry;

using Renci.SshNet;
using Renci.SshNet.Common;

using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// <para>Creates an SSH client using any passed in network information obtained from NodeConfiguration and any User Configuration</para>
/// </summary>
/// <seealso href="https://github.com/sshnet/SSH.NET/" />
public class SSHClientContextFactory(ILoggerFactory loggerFactory) : ISSHClientContextFactory
{
    /// <summary>
    /// Used both to load the PEM key and as the SSH login name.
    /// </summary>
    private const string DefaultUsername = "DefaultUser";
    private ILoggerFactory loggerFactory { get; } = loggerFactory;

    /// <inheritdoc/>
    public async Task<ISSHClientContext> CreateAsync(IPAddress iPAddress, int port, CancellationToken cancellationToken)
    {
        RetryStrategyOptions retryStrategyOptions = new RetryStrategyOptions
        {
            ShouldHandle = new PredicateBuilder()
                .Handle<SshConnectionException>(x => x.Message.Contains("Key exchange negotiation failed"))
                .Handle<SshAuthenticationException>(x => x.Message.Contains("Permission denied (publickey)")),
            BackoffType = DelayBackoffType.Exponential,
            UseJitter = true, // Adds a random factor to the delay
            MaxRetryAttempts = 4,
            Delay = TimeSpan.FromSeconds(2),
        };

        return await this.CreateAsyncRenci(iPAddress, port, retryStrategyOptions, cancellationToken);
    }

    /// <inheritdoc/>
    public async Task<ISSHClientContext> CreateAsyncRenci(IPAddress iPAddress, int port, RetryStrategyOptions retryStrategyOptions, CancellationToken cancellationToken)
    {
        using Stream stream = await CerticateLoaderUtil.PemCertificateStream(DefaultUsername);
        // The key is parsed here, so the PEM stream can be disposed when this method ends.
        PrivateKeyFile privateKeyFile = new PrivateKeyFile(stream);

        PrivateKeyAuthenticationMethod privateKey = new PrivateKeyAuthenticationMethod(DefaultUsername, privateKeyFile);
        // The key is the only authentication method, and the host is the IP address in string
        // form.
        SSHClientContextRenci wrapper = new SSHClientContextRenci(this.loggerFactory, retryStrategyOptions) { ConnectionInfo = new(iPAddress.ToString(), port, DefaultUsername, privateKey) };

        await wrapper.InitializeAsync(cancellationToken);

        return wrapper;
    }

    /// <summary>
    /// Same as CreateAsyncRenci, which already takes the caller's retry options.
    /// </summary>
    public async Task<ISSHClientContext> CreateWithRetryAsync(IPAddress iPAddress, int port, RetryStrategyOptions retryStrategyOptions, CancellationToken cancellationToken)
    {
        return await this.CreateAsyncRenci(iPAddress, port, retryStrategyOptions, cancellationToken);
    }
}
