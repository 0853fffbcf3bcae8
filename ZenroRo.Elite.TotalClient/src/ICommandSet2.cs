/*
 * Declares slot-based storage commands. They erase a slot, hand out write or read-write file
 * providers, read or set the active design slot, find the draft slot and list every slot with its
 * design name. The two directory-listing methods carry an Obsolete attribute with error set to
 * true, so any call to them fails to compile.
 */
using ZenroRo.ElitePI.DesignerV2.Abstractions.Storage;
using ZenroRo.ElitePI.DesignerV2.StorageProviders;
using ZenroRo.Network;
using ZenroRo.Network.SSHHelper.ZenroRo.Network.SSHHelper;
using Renci.SshNet;
using Renci.SshNet.Sftp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace ZenroRo.Elite.TotalClient
{
    public interface ICommandSet2
    {
        

        Task EraseSlotContentsAsync(Slot slot, CancellationToken cancellationToken);
        Task<IFileWriteProvider> GetFileWriteProviderAsync(Slot slot, CancellationToken cancellationToken);

        /// <summary>
        /// Unlike the write-only provider above, this one is keyed by a SlotDesign rather than a
        /// bare Slot.
        /// </summary>
        Task<IFileReadWriteProvider> GetFileReadWriteProviderAsync(SlotDesign slotDesign, CancellationToken cancellationToken);

        Task SetActivativeDesignSlotAsync(SlotDesign slotDesign, CancellationToken cancellationToken);

        Task<SlotDesign> GetActiveSlotAndDesignNameAsync(CancellationToken cancellationToken);

        Task<Slot> GetDraftSlotAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Because the error flag is true, any use of this member is a compile error rather than a
        /// warning.
        /// </summary>
        [Obsolete("S-Bridge v10 with SSH V3 is limited to files with no attributes. directories will not be marked correctely ", true)]
        Task<IReadOnlyList<RemoteDirectoryTuple>> GetDirectoryListingAsync(SearchOption searchOption, CancellationToken cancellationToken);

        [Obsolete("S-Bridge v10 with SSH V3 is limited to files with no attributes. directories will not be marked correctely ", true)]
        Task<IReadOnlyList<RemoteDirectoryTuple>> GetSlotDirectoryListingAsync(Slot slot, SearchOption searchOption, CancellationToken cancellationToken);

        Task<IReadOnlyList<SlotDesign>> GetAllSlotsAndDesignNamesAsync(CancellationToken cancellationToken);
    }
}
