using ZALNOTOR.UI.Components.Components.Common;
using ZenroRo.Elite.TotalClient.Abstractions.DeviceV2;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using ZenroRo.Elite.TotalClient.Abstractions.Networks;
using ZenroRo.Elite.TotalClient.Abstractions.ScannerV2;
using ZenroRo.FluentUI.Common;
using ZenroRo.Identity.Abstraction;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Logging;
using Microsoft.FluentUI.AspNetCore.Components;
using ZALNOTOR.UI.Components.Components.Networks.Dialogs;
using ZenroRo.Core.Tools.Abstractions;
using MermaidJS.Blazor;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;

namespace ZALNOTOR.UI.Components.Components.Networks
{
    public partial class NetworkDetailView : DataFetcherComponent<NetworkRangeDTOV2>
    {
        [Parameter]
        public required string NetworkRangeUUID { get; set; }
        [Inject]
        private INetworkAddressServiceV2 _networkAddressService { get; set; } = default!;
        [Inject]
        private CEGlobalState CEGlobalState { get; set; } = default!;
        [Inject]
        private INetworkRangeServiceV2 _networkRangeService { get; set; } = default!;
        [Inject]
        private IScanningServiceV2 _networkScanService { get; set; } = default!;
        [Inject]
        private IDeviceServiceV2 _deviceService { get; set; } = default!;
        [Inject]
        private IBrowserTimeProvider BrowserTimeProvider { get; set; } = default!;
        [Inject]
        private IEliteNavigationService _eliteNavigationService { get; set; } = default!;
        [Inject]
        private INetworkDialogFactory NetworkDialogFactory { get; set; } = default!;

        [Inject]
        private IDialogService DialogService { get; set; } = default!;

        [Inject]
        private NavigationManager Navigation { get; set; } = default!;

        protected override Task<DataFetcherOptions> SetDataFetcherOptionsAsync(DataFetcherOptions options)
        {
            options.DefaultValue = null;
            options.AutomaticRefreshEvents = [
                    CreateRefreshEvent(_networkRangeService),
                    CreateRefreshEvent(CEGlobalState),
                    ];
            return base.SetDataFetcherOptionsAsync(options);
        }

        /// <summary>
        /// Reloads every range and keeps the one whose UUID matches. Single throws if no range or
        /// more than one range has that UUID, for example after the range is deleted elsewhere. The
        /// cancellation token passed in is not forwarded to the service.
        /// </summary>
        protected override async Task<NetworkRangeDTOV2> GetDataBackgroundAsync(CancellationToken cancellationToken)
        {
            var ranges = await this._networkRangeService.GetNetworkRangesAsync(CancellationToken.None);
            return ranges.Where(r => r.NetworkRangeUUID == NetworkRangeUUID).Single();
        }
        private async Task StartScan(MouseEventArgs mouseEventArgs)
        {
            CreateScanJobRequestItemDTO[] pairs = [];
            var req = this.GetDataSnapshot();
            var ipAddresses = Array.Empty<string>();
            // When local-network auto-sense is on, the stored start and end addresses are ignored.
            // Instead every subnet of this machine's IPv4 interfaces is expanded and concatenated.
            // Two interfaces on the same subnet contribute their addresses twice.
            if (req.AutoSenseLocalNetork)
            {
                foreach (var s in _networkAddressService.GetIPv4AddressesLocalMachine())
                {
                    ipAddresses = ipAddresses.Concat(_networkAddressService.GetIPAddressRangeSubnet(s.IPV4Address, s.IPV4Mask)).ToArray();
                }
            }
            else
            {
                ipAddresses = _networkAddressService.GetIPAddressRangeBetweenAddresses(req.IPAddressStartScan, req.IPAddressEndScan);
            }

            // With default ports on, the stored ScanPorts are ignored for the scan. The page still
            // lists them if any exist.
            var ports = req.UseDefaultPorts ? _networkScanService.GetDefaultPorts() : req.ScanPorts;

            // The whole address list and port set go into one request item, so the job has exactly
            // one item.
            pairs = pairs.Append(new CreateScanJobRequestItemDTO(ipAddresses, ports)).ToArray();
            // The job is named with the current UTC time formatted by the server's culture. It is
            // labelled with the range code.
            var scanID = await _networkScanService.CreateScanJobAsync(DateTime.UtcNow.ToString(), "Scan For " + req.NetworkRangeCode, pairs, CancellationToken.None);
            // Create and start are separate calls. If start fails, the created job stays unstarted
            // and no navigation happens.
            await _networkScanService.StartScanJobAsync(scanID.ScanJobUUID, CancellationToken.None);
            Navigation.NavigateTo(_eliteNavigationService.GetAreaDetails("ScanReports", scanID.ScanJobUUID), replace: false);
        }

        private async Task EditNetworkRange(NetworkRangeDTOV2 netToEdit)
        {
            var dialogResult = await NetworkDialogFactory.OpenEditDialogAsync(netToEdit.NetworkRangeUUID, LifetimeCancellationToken);
            // Only a dialog that was confirmed and returned data triggers a reload. The reload is
            // not awaited.
            if (dialogResult.Data != default && !dialogResult.Cancelled)
            {
                ManualRefreshDataAsync();
            }
        }
        private async Task DeleteNetworkRanges()
        {
            var dialogParameters = new DialogParameters
            {
                Title = $"Confirmation",
                PrimaryAction = "OK",
                SecondaryAction = "Cancel",
                TrapFocus = true,
                Modal = true,
                PreventScroll = true,
            };
            var confimDialog = await DialogService.ShowDialogAsync<ConfirmDialog>(new ConfirmModel("Are you sure you want to delete this ENET?"), dialogParameters);
            var result = await confimDialog.Result;
            if (!result.Cancelled)
            {
                var _data = this.GetDataSnapshot();
                if (_data != default)
                {
                    // Auto-refresh is turned off before removal. Otherwise a refresh could run
                    // after the range is gone, and Single would throw on the missing UUID.
                    await this.SetAutomaticRefreshAsync(false);
                    await _networkRangeService.RemoveNetworkRangesAsync([_data.NetworkRangeUUID], CancellationToken.None);
                    // The list page opens only after removal completes. A failed removal leaves
                    // the user here with auto-refresh off.
                    Navigation.NavigateTo(_eliteNavigationService.GetAreaList("Networks"), replace: false);
                }
            }
        }
    }
}
