/*
 * Connects the general storage provider base to a remote slot: the public constructor builds a
 * RemoteFileSystemImpl for the design's slot with its own logger and passes the slot name to the
 * base as its path.
 */
using ZenroRo.ElitePI.DesignerV2.StorageProviders;
using ZenroRo.ElitePI.DesignerV2.StorageProviders.Common;
using ZenroRo.Network.SSHHelper;
using Microsoft.Extensions.Logging;

namespace ZenroRo.Elite.TotalClient.StorageProviders;

public class RemoteStorageProvider
    : GeneralStorageProviderBase
{
    #region Constructors

    public RemoteStorageProvider(ISSHClientContext sshclient, SlotDesign slotDesign, ILoggerFactory loggerFactory) :
        this(slotDesign.Slot.SlotName, new RemoteFileSystemImpl(sshclient, slotDesign.Slot, loggerFactory.CreateLogger<RemoteFileSystemImpl>()),
        loggerFactory)
    {
    }

    private RemoteStorageProvider(string path, ILowLevelProvider lowLevelProvider, ILoggerFactory loggerFactory)
        : base(path, lowLevelProvider, loggerFactory)
    {
    }

    #endregion Constructors
}
