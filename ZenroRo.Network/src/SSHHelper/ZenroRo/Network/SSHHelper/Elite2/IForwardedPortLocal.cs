/*
 * Exposes the host and port that a forwarded port is bound to.
 */
using Renci.SshNet;

namespace ZenroRo.Network.SSHHelper.ZenroRo.Network.SSHHelper.Elite2
{
    public interface IForwardedPortLocal
    {
        string BoundHost { get; }
        uint BoundPort { get; }
    }
}
