using System.ComponentModel.DataAnnotations;
using ZALNOTOR.UI.Components.Components.Common;
using ZenroRo.Elite.TotalClient.Abstractions.ENETv2;
using Microsoft.FluentUI.AspNetCore.Components;

namespace ZALNOTOR.UI.Components.Components.ENETs.Dialogs;

/// <summary>
/// Opens the dialog that edits an ENET.
/// </summary>
public interface IENETDialogFactory
{
    Task<CEDialogResult<ENETDTOV2>> OpenEditDialogAsync(string ENETRangeUUID, CancellationToken cancellationToken);
}
