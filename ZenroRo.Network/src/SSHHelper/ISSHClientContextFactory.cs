/*
 * Declares a factory that opens an SSH client context for an IP address and port, either in one
 * attempt or under a Polly retry strategy set by the caller.
 */
using ZenroRo.Core.Tools;
using Polly;
using Polly.Retry;
using Renci.SshNet;
using System.Net;
using System.Threading.Tasks;

namespace ZenroRo.Network.SSHHelper
{
    public interface ISSHClientContextFactory
    {
        Task<ISSHClientContext> CreateWithRetryAsync(IPAddress iPAddress, int port, RetryStrategyOptions retryStrategyOptions, CancellationToken cancellationToken);
        Task<ISSHClientContext> CreateAsync(IPAddress iPAddress, int port, CancellationToken cancellationToken);
    }
}
