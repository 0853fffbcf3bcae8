/*
 * Opens a design picker dialog whose outcome arrives as a CEDialogResult of DesignPickerModel.
 */
using ZALNOTOR.UI.Components.Components.Common;
namespace ZALNOTOR.UI.Components.Components.Misc.Dialogs
{
    public interface IDesignPickerDialogFactory
    {
        Task<CEDialogResult<DesignPickerModel>> OpenDesignPickerDialogAsync(CancellationToken cancellationToken);
    }
}
