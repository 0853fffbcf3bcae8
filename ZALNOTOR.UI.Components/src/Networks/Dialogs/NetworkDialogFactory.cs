/*
 * Opens Fluent UI dialogs to create or edit a network range and wraps each closed dialog's result
 * in a CEDialogResult. Adding starts from a new DTO, while editing first loads the existing range
 * by its UUID from the range service. Both open non-modal dialogs with page scrolling prevented
 * and wait until the user closes them.
 */
using ZALNOTOR.UI.Components.Components.Common;
using ZenroRo.Elite.TotalClient.Abstractions.Networks;
using Microsoft.FluentUI.AspNetCore.Components;

namespace ZALNOTOR.UI.Components.Components.Networks.Dialogs;

    public class NetworkDialogFactory : INetworkDialogFactory
    {
        private INetworkRangeServiceV2 NetworkRangeServiceV2 { get; set; }
        private IDialogService DialogService { get; set; }

        public NetworkDialogFactory(INetworkRangeServiceV2 networkRangeServiceV2, IDialogService dialogService)
        {
            this.NetworkRangeServiceV2 = networkRangeServiceV2;
            this.DialogService = dialogService;
        }
    
        public async Task<CEDialogResult<NetworkRangeDTOV2>> OpenAddDialogAsync(CancellationToken cancellationToken)
        {
            // The new range starts with UseDefaultPorts set, so the add form opens with default
            // ports chosen.
            var data = new NetworkRangeDTOV2 { UseDefaultPorts = true };
            var parameters = new DialogParameters
            {
                Title = $"Create Network Range", PreventScroll = true, PrimaryAction = "Add",
                Modal=false
            };

            var dialog = await DialogService.ShowDialogAsync<NetworkRangeDTOV2>(typeof(NetworkAddDialog), data, parameters);
            // Awaiting dialog.Result holds this call until the dialog closes, so the caller
            // receives the final outcome.
            return CEDialogResult<NetworkRangeDTOV2>.Create(await dialog.Result);
        }
    
        public async Task<CEDialogResult<NetworkRangeDTOV2>> OpenEditDialogAsync(string NetworkRangeUUID, CancellationToken cancellationToken)
        {
            // The cancellation token reaches only this lookup. Showing the dialog does not take
            // it.
            var data = await NetworkRangeServiceV2.GetNetworkRangeAsync(NetworkRangeUUID, cancellationToken);
            var parameters = new DialogParameters
            {
                Title = $"Edit Network Range", PreventScroll = true, PrimaryAction = "Ok", Modal=false
            };

            var dialog = await DialogService.ShowDialogAsync<NetworkRangeDTOV2 >(typeof(NetworkEditDialog), data, parameters);
            return CEDialogResult<NetworkRangeDTOV2>.Create(await dialog.Result);
        }

    }
