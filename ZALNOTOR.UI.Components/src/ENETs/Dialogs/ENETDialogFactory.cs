/*
 * Loads one ENET record by its UUID through the v2 ENET service, opens it in a modal "Edit ENET"
 * dialog, waits for the user to close it and wraps the outcome in a CEDialogResult.
 * ENETRangeMutable copies the record's name, notes, code and colour into settable properties, with
 * name and code marked as required.
 */
using System.ComponentModel.DataAnnotations;
using ZALNOTOR.UI.Components.Components.Common;
using ZenroRo.Elite.TotalClient.Abstractions.ENETv2;
using Microsoft.FluentUI.AspNetCore.Components;

namespace ZALNOTOR.UI.Components.Components.ENETs.Dialogs;

public class ENETDialogFactory : IENETDialogFactory
{
    private IENETServiceV2 ENETRangeServiceV2 { get; set; }

    private IDialogService DialogService { get; set; }

    public ENETDialogFactory(IENETServiceV2 ENETRangeServiceV2, IDialogService dialogService)
    {
        this.ENETRangeServiceV2 = ENETRangeServiceV2;
        DialogService = dialogService;
    }

    public async Task<CEDialogResult<ENETDTOV2>> OpenEditDialogAsync(string ENETRangeUUID, CancellationToken cancellationToken)
    {
        // If this lookup throws or is cancelled, no dialog is opened.
        var ENETRangeDTO = await ENETRangeServiceV2.GetENETAsync(ENETRangeUUID, cancellationToken);


        var dialogParameters = new DialogParameters()
        {
            Title = "Edit ENET",
            PreventScroll = true,
            PrimaryAction = "Ok",
            Modal = true,
        };

        // The fetched DTO is passed as the dialog's content.
        var dlg = await DialogService.ShowDialogAsync<ENETDTOV2>(typeof(ENETEditDialog), ENETRangeDTO, dialogParameters);
        // Completes only when the user closes the dialog.
        var result = await dlg.Result;
        return CEDialogResult<ENETDTOV2>.Create(result);
    }
}


internal class ENETRangeMutable
{
    /// <summary>
    /// The DTO's values are copied, so reassigning these properties later leaves the DTO unchanged.
    /// </summary>
    internal ENETRangeMutable(ENETDTOV2 ENET)
    {
        NewName = ENET.ENETName;
        NewNotes = ENET.ENETNotes;
        NewCode = ENET.ENETCode;
        NewColor = ENET.ENETColor;
    }

    /// <summary>
    /// Data-annotation validation rejects null here and, by default, empty or whitespace-only
    /// strings.
    /// </summary>
    [Required(ErrorMessage = "Name is required")]
    public string NewName { get; set; }

    [Required(ErrorMessage = "Code is required")]
    public string NewCode { get; set; }

    public string NewColor { get; set; }

    public string NewNotes { get; set; }
}
