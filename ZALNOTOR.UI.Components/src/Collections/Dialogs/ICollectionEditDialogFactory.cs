/*
 * Declares the collection-detail dialogs by adding color-picker and edit-and-copy dialogs to the
 * shared add/edit pair, each reporting through a CEDialogResult of CollectionDetailDTO.
 */
using ZALNOTOR.UI.Components.Components.Common;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2;
namespace ZALNOTOR.UI.Components.Components.Collections.Dialogs
{
    /// <summary>
    /// Both type arguments are CollectionDetailDTO, so the inherited edit dialog takes the detail
    /// object itself rather than an identifier.
    /// </summary>
    public interface ICollectionEditDialogFactory : ICreateEditDialogFactory<CollectionDetailDTO, CollectionDetailDTO>
    {
        Task<CEDialogResult<CollectionDetailDTO>> OpenColorPickerDialogAsync(DesignCollectionDTOV2 data, CancellationToken cancellationToken);
        Task<CEDialogResult<CollectionDetailDTO>> OpenEditAndCopyDialogAsync(DesignCollectionDTOV2 designCollectionDTOV2, CancellationToken cancellationToken);
    }
}
