/*
 * Opens the subscription add and edit dialogs through the FluentUI dialog service and returns what
 * the user did as a CEDialogResult. Both paths show the same CustomerUpsertDialog component with a
 * SubscriptionDTOV2 as its content. They differ only in the title, the primary button text and
 * where that content comes from. Adding starts from a new empty object, while editing first loads
 * the stored subscription through ISubscriptionServiceV2 and then opens the dialog.
 */
using ZALNOTOR.UI.Components.Components.Common;
using ZenroRo.Elite.TotalClient.Abstractions.SubscriptionsV2;
using Microsoft.FluentUI.AspNetCore.Components;

namespace ZALNOTOR.UI.Components.Components.ElitePlus.Dialogs
{
    public class SubscriptionDialogFactory : ISubscriptionDialogFactory
    {
        /// <summary>
        /// Only the edit path reads through this service, since adding needs no stored data.
        /// </summary>
        private ISubscriptionServiceV2 SubscriptionServiceV2 { get; set; }

        private IDialogService DialogService { get; set; }
        public SubscriptionDialogFactory(
            ISubscriptionServiceV2 subscriptionServiceV2,
            IDialogService dialogService
            )
        {
            SubscriptionServiceV2 = subscriptionServiceV2;
            DialogService = dialogService;
        }

        public async Task<CEDialogResult<SubscriptionDTOV2>> OpenAddDialogAsync(CancellationToken cancellationToken)
        {
            SubscriptionDTOV2 subscription =  new SubscriptionDTOV2();

            var parameters = new DialogParameters()
            {
                Title = "Add Subscription",
                PreventScroll = true,
                PrimaryAction = "Add",
                Modal = false,
                Width = "800px",
            };

            // Awaiting ShowDialogAsync gives back the open dialog, and awaiting its Result below
            // waits until the user closes it.
            var dialog = await DialogService.ShowDialogAsync<SubscriptionDTOV2>(
                typeof(CustomerUpsertDialog),
                subscription,
                parameters
            );

            return CEDialogResult<SubscriptionDTOV2>.Create(
                await dialog.Result);
        }

        public async Task<CEDialogResult<SubscriptionDTOV2>> OpenEditDialogAsync(string subscriptionUUID, CancellationToken cancellationToken)
        {
            // If this load throws, no dialog opens and the exception reaches the caller.
            SubscriptionDTOV2 subscription = await SubscriptionServiceV2.GetSubscriptionAsync(subscriptionUUID, cancellationToken);

            var parameters = new DialogParameters()
            {
                Title = "Edit Subscription",
                PreventScroll = true,
                PrimaryAction = "Save",
                Modal = false,
                Width = "800px",
            };

            var dialog = await DialogService.ShowDialogAsync<SubscriptionDTOV2>(
                typeof(CustomerUpsertDialog),
                subscription,
                parameters
            );

            return CEDialogResult<SubscriptionDTOV2>.Create(
                await dialog.Result);
        }
    }
}
