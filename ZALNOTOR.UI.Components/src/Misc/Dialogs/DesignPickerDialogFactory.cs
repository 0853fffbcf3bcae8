/*
 * Opens the design picker as a modal dialog through the FluentUI dialog service and wraps the
 * dialog's outcome in a CEDialogResult for the caller.
 */
using Microsoft.FluentUI.AspNetCore.Components;
using ZALNOTOR.UI.Components.Components.Common;

namespace ZALNOTOR.UI.Components.Components.Misc.Dialogs
{
    public class DesignPickerDialogFactory : IDesignPickerDialogFactory
    {
        private IDialogService DialogService { get; set; }
        public DesignPickerDialogFactory(IDialogService dialogService)
        {
            DialogService = dialogService;
                    }

        public async Task<CEDialogResult<DesignPickerModel>> OpenDesignPickerDialogAsync(CancellationToken cancellationToken)
        {            
            // The model starts with a null first argument and a predicate that returns true for
            // any input.
            DesignPickerModel dm = new(null, (a) => true);

            var parameters = new DialogParameters()
            {
                Title = "Confirmation",
                PrimaryAction = "Ok",
                SecondaryAction = "Cancel",
                TrapFocus = true,
                Modal = true,
                PreventScroll = true,
                Width = "700px"
            };

            // The inner await shows the dialog and returns its reference. The outer await waits on
            // Result, which completes only when the dialog closes.
            var dialog = await (await DialogService.ShowDialogAsync<DesignPickerModel>(typeof(DesignPicker),dm,parameters)).Result;
            return CEDialogResult<DesignPickerModel>.Create(dialog);
            
        }

    }
}
