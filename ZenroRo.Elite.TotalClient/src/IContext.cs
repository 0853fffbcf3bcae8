/*
 * Bundles both device command sets behind one disposable context and adds an async check of
 * whether the context is connected.
 */
using ZenroRo.Network;
using ZenroRo.Network.SSHHelper;
using ZenroRo.Network.SSHHelper.ZenroRo.Network.SSHHelper;
using ZenroRo.Network.SSHHelper.ZenroRo.Network.SSHHelper.Elite;

using Renci.SshNet;
using Renci.SshNet.Sftp;

using System;
using System.Threading.Tasks;

namespace ZenroRo.Elite.TotalClient
{  

    public interface IContext : IDisposable
    {
        ICommandSet1 CommandSet1 { get; }
        ICommandSet2 CommandSet2 { get; }
        Task<bool> IsConnectedAsync();
    }
}
