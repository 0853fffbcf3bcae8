using ZALNOTOR.UI.Components.Components.Common;
using ZenroRo.Elite.TotalClient.Abstractions.Networks;
using Microsoft.FluentUI.AspNetCore.Components;

namespace ZALNOTOR.UI.Components.Components.Networks.Dialogs;

/// <summary>
/// Opens the dialogs that add and edit network ranges.
/// </summary>
public interface INetworkDialogFactory : ICreateEditDialogFactory<NetworkRangeDTOV2, string>
{
}
