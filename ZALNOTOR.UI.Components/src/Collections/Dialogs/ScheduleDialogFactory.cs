/*
 * Shows a modal Fluent UI dialog for editing an array of schedule periods and wraps what it
 * returns in a CEDialogResult, while adding a schedule throws NotSupportedException. The injected
 * dialog service is stored in a private property and used by the edit method.
 */
using ZALNOTOR.UI.Components.Components.Common;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;
using Microsoft.FluentUI.AspNetCore.Components;

namespace ZALNOTOR.UI.Components.Components.Collections.Dialogs;

/// <summary>
/// Creates an instance of <see cref="ICreateEditDialogFactory{SchedulePeriodDTOV2[], SchedulePeriodDTOV2[]}"/>.
/// </summary>
public class ScheduleDialogFactory : IScheduleDialogFactory
{
    /// <summary>
    /// Initializes an instance of the <see cref="ScheduleDialogFactory"/> type.
    /// </summary>
    /// <param name="dialogService">The Microsoft Fluent UI <see cref="IDialogService"/> instance.</param>
    public ScheduleDialogFactory(IDialogService dialogService)
      => this.DialogService = dialogService;

    private IDialogService DialogService
    {
        get;
        set;
    }

    /// <inheritdoc/>
    public Task<CEDialogResult<SchedulePeriodDTOV2[]>> OpenAddDialogAsync(CancellationToken cancellationToken)
      => throw new NotSupportedException("Adding a schedule is not supported.");

    /// <inheritdoc/>
    public async Task<CEDialogResult<SchedulePeriodDTOV2[]>> OpenEditDialogAsync(SchedulePeriodDTOV2[] schedule, CancellationToken cancellationToken)
    {
        // The constructor does not check its argument, so a null service is caught here before any
        // dialog is built.
        ArgumentNullException.ThrowIfNull(this.DialogService);
        ArgumentNullException.ThrowIfNull(schedule);

        // Setting PreventDismissOnOverlayClick means a click outside the modal does not close it.
        var parameters = new DialogParameters
        {
            Title = "Edit Schedule",
            PreventScroll = true,
            PrimaryAction = "Ok",
            Modal = true,
            Width = "55em",
            PreventDismissOnOverlayClick = true
        };

        // The schedule array becomes the content handed to ScheduleEditDialog.
        var dialog = await this.DialogService.ShowDialogAsync<SchedulePeriodDTOV2[]?>(typeof(ScheduleEditDialog), schedule, parameters);
        // Awaiting Result waits until the user closes the dialog, not just until it appears.
        var result = await dialog.Result;

        return CEDialogResult<SchedulePeriodDTOV2[]>.Create(result);
    }
}
