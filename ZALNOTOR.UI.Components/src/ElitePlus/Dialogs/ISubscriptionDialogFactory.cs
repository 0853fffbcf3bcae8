using ZALNOTOR.UI.Components.Components.Common;
using ZenroRo.Elite.TotalClient.Abstractions.SubscriptionsV2;
using Microsoft.FluentUI.AspNetCore.Components;

namespace ZALNOTOR.UI.Components.Components.ElitePlus.Dialogs;

/// <summary>
/// Opens the dialogs that add and edit ElitePlus subscriptions.
/// </summary>
public interface ISubscriptionDialogFactory : ICreateEditDialogFactory<SubscriptionDTOV2, string>
{
}
