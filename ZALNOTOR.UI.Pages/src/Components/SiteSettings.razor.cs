/*
 * Shows the SiteSettingsPanel as a right-aligned panel dialog with a title, an OK button and a
 * dismiss control.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;

namespace ZALNOTOR.UI.Pages.Components;

public partial class SiteSettings : ComponentBase
{
    [Parameter]
    public bool Disabled { get; set; }
    private IDialogReference _dialog = default!;
    private async Task OpenSiteSettingsAsync()
    {
        _dialog =
            await DialogService.ShowPanelAsync<SiteSettingsPanel>(new DialogParameters()
            {
                ShowTitle = true,
                Title = "Site settings",
                Alignment = HorizontalAlignment.Right,
                PrimaryAction = "OK",
                SecondaryAction = null,
                ShowDismiss = true,
            });

        // Keeps the method pending until the panel closes; the dialog's result itself is not used.
        await _dialog.Result;
    }
}
