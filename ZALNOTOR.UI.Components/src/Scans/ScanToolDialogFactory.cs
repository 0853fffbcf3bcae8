/*
 * Defines a form model requiring a host or IP address and ports, and a factory that opens the
 * ScanTool dialog as a modal with Finish and Cancel actions.
 */
using System.ComponentModel.DataAnnotations;
using ZALNOTOR.UI.Components.Components.Scans;
using Microsoft.FluentUI.AspNetCore.Components;

namespace ZALNOTOR.UI.Components.Components.Scans;

public class ScanInformationModel
{
    [Required(ErrorMessage = "IP Address or Hostname is required")]
    public string? IPAddress { get; set; }

    [Required(ErrorMessage = "Ports are required")]
    public string? Ports { get; set; }
}
public class ScanToolDialogFactory(IDialogService DialogService) : IScanToolDialogFactory
{
    /// <summary>
    /// Awaits only the opening of the dialog and returns without waiting for or reading its result.
    /// </summary>
    public async Task OpenScanToolDialogAsync(CancellationToken cancellationToken)
    {
        DialogParameters parameters = new()
        {
            PrimaryAction = "Finish",
            SecondaryAction = "Cancel",
            PrimaryActionEnabled = true,
            Width = "500px",
            TrapFocus = false,
            Modal = true,
            PreventScroll = false,
        };

        await DialogService.ShowDialogAsync<ScanTool>(parameters);
    }

}
