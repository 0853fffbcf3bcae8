/*
 * Adapts an SSH.NET local forwarded port to IForwardedPortLocal, exposing only its bound host and
 * bound port.
 */
using ZenroRo.Network.SSHHelper.ZenroRo.Network.SSHHelper.Elite2;

using Renci.SshNet;


namespace ZenroRo.Network.SSHHelper.RenciImpl;

public class ForwardedPortLocalRenci : IForwardedPortLocal
{
    private readonly ForwardedPortLocal forwardedPort;

    public ForwardedPortLocalRenci(ForwardedPortLocal forwardedPort)
    {
        this.forwardedPort = forwardedPort;
    }

    public string BoundHost => this.forwardedPort.BoundHost;

    public uint BoundPort => this.forwardedPort.BoundPort;
}
