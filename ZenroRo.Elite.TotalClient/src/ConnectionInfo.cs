/*
 * IP address and port that Context opens its SSH connection to.
 */
using System.Net;

namespace ZenroRo.Elite.TotalClient;

public class ConnectionInfo
{
    public required IPAddress Address { get; set; }
    public required int Port { get; set; }
}
