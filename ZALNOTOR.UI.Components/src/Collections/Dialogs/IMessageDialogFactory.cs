/*
 * Declares the dialogs for messages on design controls. Beyond the inherited add dialog and the
 * string-keyed edit dialog, it adds scheduled and floor add dialogs placed at a given rectangle
 * and a media replacement dialog. Rename and stream-edit dialogs return the lighter
 * MessageSimpleUpdateWrapper.
 */
using ZALNOTOR.UI.Components.Components.Common;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;
using ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;
namespace ZALNOTOR.UI.Components.Components.Collections.Dialogs
{
    public interface IMessageDialogFactory : ICreateEditDialogFactory<MessageDialogWrapper, string>
    {


        /// <summary>
        /// The cancellation token has a default only on the two add dialogs, so callers can omit it
        /// there but must pass one to replace, rename and stream-edit.
        /// </summary>
        Task<CEDialogResult<MessageDialogWrapper>> OpenAddScheduledDialogAsync(DesignControlCompositeKeyDTOV2 controlKey, RectDTO rect, CancellationToken cancellationToken = default);

        Task<CEDialogResult<MessageDialogWrapper>> OpenAddFloorDialogAsync(DesignControlCompositeKeyDTOV2 controlKey, RectDTO rect, CancellationToken cancellationToken = default);


        Task<CEDialogResult<MessageDialogWrapper>> OpenReplaceDialog(MediaDTOV2 media, ScheduledMessageDTOV2 key, CancellationToken cancellationToken);


        Task<CEDialogResult<MessageSimpleUpdateWrapper>> OpenRenameDialog(IDesignControlMessageCompositeKey key, string elitePath, CancellationToken cancellationToken);

        Task<CEDialogResult<MessageSimpleUpdateWrapper>> OpenStreamEditDialog(IDesignControlMessageCompositeKey key, MediaDTOV2 streamingMedia, CancellationToken cancellationToken);
    }
}
