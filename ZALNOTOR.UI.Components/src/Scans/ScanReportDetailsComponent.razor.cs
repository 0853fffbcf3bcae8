/*
 * Loads one scan job's details and history together with the full device list, and builds a report
 * record with header totals, the found devices linked to their detail pages, and the scanned hosts
 * that matched no device. SetDataFetcherOptionsAsync makes the scanning service and the global
 * state automatic refresh sources, and GetDataBackgroundAsync produces the data. The button
 * handlers read the current snapshot and act on its ScanJobUUID. Start and stop call the service
 * and then request a manual refresh, while delete first asks for confirmation and then navigates
 * back to the report list.
 */
using ZALNOTOR.UI.Components.Components.Tasks;
using ZenroRo.Drawing.Abstractions;
using ZenroRo.Elite.TotalClient.Abstractions.DeviceV2;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using ZenroRo.Elite.TotalClient.Abstractions.Networks;
using ZenroRo.Elite.TotalClient.Abstractions.ScannerV2;
using ZenroRo.FluentUI.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.FluentUI.AspNetCore.Components;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace ZALNOTOR.UI.Components.Components.Scans;

public partial class ScanReportDetailsComponent : DataFetcherComponent<ScanReportDetailsComponent.ScanReportDetailWrapper>
{
    [Parameter]
    public string ScanJobUUID { get; set; } = string.Empty;

    [Inject]
    private IScanningServiceV2 ScanningServiceV2 { get; set; } = default!;

    [Inject]
    private IEliteNavigationService NavigationService { get; set; } = default!;

    [Inject]
    private IDeviceServiceV2 DeviceServiceV2 { get; set; } = default!;

    [Inject]
    private INetworkAddressServiceV2 NetworkAddressServiceV2 { get; set; } = default!;

    [Inject]
    private CEGlobalState CEGlobalState { get; set; } = default!;

    [Inject]
    private NavigationManager NavigationManager { get; set; } = default!;

    [Inject]
    private IDialogService DialogService { get; set; } = default!;

    /// <summary>
    /// Holds the hidden download control that the export button uses to save the snapshot as a JSON
    /// file named "Scanreport".
    /// </summary>
    private DownloadHidden downloadHiddenControls = default!;

    private bool ShowDevicesNotFound = false;

    /// <summary>
    /// Paging state for the list of hosts with no device; it stays unset until OnInitializedAsync
    /// runs.
    /// </summary>
    private PaginationState pagination_missing = default!;

    protected override Task OnInitializedAsync()
    {
        // Built here rather than in a field initializer because the injected global state, which
        // supplies the page size, is only set after construction.
        pagination_missing = new PaginationState
        {
            ItemsPerPage = CEGlobalState.ItemsPerPage
        };

        return base.OnInitializedAsync();
    }

    private Task ButtonExportClick(MouseEventArgs mouseEventArgs)
    {
        ScanReportDetailWrapper _data = GetDataSnapshot();

        return downloadHiddenControls.DownloadObjectAsJson(_data, "Scanreport");
    }

    private async Task DeleteScanReportsAsync(MouseEventArgs mouseEventArgs)
    {
        DialogParameters parameters = new DialogParameters
        {
            Title = "Confirmation",
            PrimaryAction = "OK",
            SecondaryAction = "Cancel",
            TrapFocus = true,
            Modal = true,
            PreventScroll = true,
        };

        IDialogReference dialog = await DialogService.ShowDialogAsync<ConfirmDialog>(new ConfirmModel("Are you sure you want to delete this scan job?"), parameters);

        DialogResult? result = await dialog.Result;

        // Only a confirmed dialog deletes anything; on cancel the page stays as it is.
        if (!result.Cancelled)
        {
            ScanReportDetailWrapper _data = GetDataSnapshot();

            // Automatic refresh is turned off before the removal, so no refresh runs against the
            // job while it is removed and the page leaves.
            await SetAutomaticRefreshAsync(false);

            await ScanningServiceV2.RemoveScanJobAsync(_data.ReportDetailsHeader.ScanJobUUID);

            NavigationManager.NavigateTo(NavigationService.GetAreaHistoryList("ScanReports"), false, false);
        }
    }

    private async Task StartScanJobAsync(MouseEventArgs mouseEventArgs)
    {
        ScanReportDetailWrapper _data = GetDataSnapshot();

        await ScanningServiceV2.StartScanJobAsync(_data.ReportDetailsHeader.ScanJobUUID);

        // Reloads the data so the header's running state and progress reflect the start.
        ManualRefreshDataAsync();
    }

    private async Task StopScanJobAsync(MouseEventArgs mouseEventArgs)
    {
        ScanReportDetailWrapper _data = GetDataSnapshot();

        await ScanningServiceV2.StopScanJobAsync(_data.ReportDetailsHeader.ScanJobUUID);

        ManualRefreshDataAsync();
    }

    /// <summary>
    /// Sets the flag and schedules a re-render through InvokeAsync; the result is always true.
    /// </summary>
    private bool ToggleShowDevicesNotFound(bool value)
    {
        ShowDevicesNotFound = value;

        InvokeAsync(StateHasChanged);

        return true;
    }

    protected override async Task<DataFetcherOptions> SetDataFetcherOptionsAsync(DataFetcherOptions options)
    {
        options.DefaultValue = null;
        options.AutomaticRefreshEvents =
        [
            CreateRefreshEvent(ScanningServiceV2),
            CreateRefreshEvent(CEGlobalState),
        ];

        return await base.SetDataFetcherOptionsAsync(options);
    }

    protected override async Task<ScanReportDetailWrapper> GetDataBackgroundAsync(CancellationToken cancellationToken)
    {
        IReadOnlyList<GetScanJobDetailsResponseDTO> detailsResponse = (await ScanningServiceV2.GetScanJobDetailsAsync(ScanJobUUID));
        // Rows are ordered by the comparison string the network address service returns, not by
        // the raw host text.
        List<GetScanJobDetailsResponseDTO> details = [.. detailsResponse.OrderBy(x => NetworkAddressServiceV2.GetIPAddressAsComparableString(x.IPAddressOrHostName))];
        GetScanJobHistoryResponseDTO history = await ScanningServiceV2.GetScanJobHistoryAsync(ScanJobUUID);

        ZenroRo.Elite.TotalClient.Abstractions.DeviceV2.DeviceDTOV2[] devices = await DeviceServiceV2.GetDevicesAsync();

        // DevicesFound counts new and existing UUIDs without removing duplicates, while the three
        // NumOf counts use Distinct. For example, row A with new [d1] and row B with existing [d1]
        // give DevicesFound 2, NumOfNewDevices 1 and NumOfExistingDevices 1.
        ScanReportDetailWrapper.ReportDetailsHeaderDTO header = new ScanReportDetailWrapper.ReportDetailsHeaderDTO(
            history.ScanJobUUID,
            history.CreatedUTC,
            history.FinishedUTC,
            details.Select(x => x.IPAddressOrHostName).Distinct().Count(),
            details.SelectMany(x => x.NewDeviceUUIDs.Concat(x.ExistingDeviceUUIDs)).Count(),
            history.Name ?? string.Empty,
            history.PercentComplete / 100,
            history.Notes ?? string.Empty,
            details.Select(x => x.Ports.Count).Sum(),
            details.SelectMany(x => x.NewDeviceUUIDs).Distinct().Count(),
            details.SelectMany(x => x.ExistingDeviceUUIDs).Distinct().Count(),
            details.SelectMany(x => x.MissingDeviceUUIDs).Distinct().Count(),
            history.IsRunning);

        // Maps each device UUID to a display entry with its address, port and detail link. IsNew
        // here is only a placeholder, because the queries below replace it with a with-expression
        // and take the first entry when a UUID repeats.
        ILookup<string, ScanReportDetailWrapper.NewExistingDevices> lookup = devices.ToLookup(
            x => x.DeviceUUID,
            x => new ScanReportDetailWrapper.NewExistingDevices(x.DeviceUUID, x.ENet.IPAddress, x.ENet.Port, true, NavigationService.GetDeviceDetails(x.DeviceUUID)));

        // A UUID with no matching device becomes DEFAULT. The last Distinct compares records by
        // value, so several unknown UUIDs collapse into one DEFAULT entry; for example, d1 known
        // and x, y unknown give [d1 entry, DEFAULT].
        List<ScanReportDetailWrapper.NewExistingDevices> newDevices = [.. details.SelectMany(x => x.NewDeviceUUIDs)
            .Distinct()
            .Select(x => lookup[x].FirstOrDefault() is not null ? lookup[x].First() with { DeviceUUID = x, IsNew = true } : ScanReportDetailWrapper.NewExistingDevices.DEFAULT)
            .Distinct()];

        // Built the same way with IsNew false, so a UUID listed as both new and existing appears
        // twice, differing only in IsNew.
        List<ScanReportDetailWrapper.NewExistingDevices> existingDevices = [.. details.SelectMany(x => x.ExistingDeviceUUIDs)
            .Distinct()
            .Select(x => lookup[x].FirstOrDefault() is not null ? lookup[x].First() with { DeviceUUID = x, IsNew = false} : ScanReportDetailWrapper.NewExistingDevices.DEFAULT)
            .Distinct()];

        // New devices come first, followed by existing ones.
        List<ScanReportDetailWrapper.NewExistingDevices> combined = [.. newDevices.Concat(existingDevices)];

        // Keeps only rows that matched no device and joins their ports with ", "; for example, a
        // host with ports 80 and 443 gives "80, 443". Distinct drops repeated host and port pairs,
        // since the records compare by value.
        ScanReportDetailWrapper.DevicesNotFoundDTO[] missing = [.. details.Where(x => x.NewDeviceUUIDs.Count == 0 && x.ExistingDeviceUUIDs.Count == 0)
            .Select(x => new { x.IPAddressOrHostName, ports = string.Join(", ", x.Ports)})
            .Select(x => new ScanReportDetailWrapper.DevicesNotFoundDTO(x.IPAddressOrHostName, x.ports, NavigationService.GetUriManualScan(x.IPAddressOrHostName, x.ports)))
            .Distinct()];

        return new ScanReportDetailWrapper()
        {
            DevicesNotFound = missing,
            ReportDetailsHeader = header,
            NewExistingDevicesList = combined,
        };
    }

    /// <summary>
    /// Being a record, the wrapper and its nested types use value equality, which the Distinct
    /// calls above depend on.
    /// </summary>
    public record ScanReportDetailWrapper
    {
        public required ReportDetailsHeaderDTO ReportDetailsHeader { get; init; }

        public required ZenroRo.Core.Tools.Collections.ValueList<DevicesNotFoundDTO> DevicesNotFound { get; init; }

        public required ZenroRo.Core.Tools.Collections.ValueList<NewExistingDevices> NewExistingDevicesList { get; init; }

        public record NewExistingDevices(
            string DeviceUUID,
            string IPAddress,
            ushort Port,
            bool IsNew,
            string Href)
        {
            /// <summary>
            /// Stands in for a UUID that is missing from the device list, with empty strings, port
            /// 0 and IsNew false.
            /// </summary>
            public static NewExistingDevices DEFAULT = new NewExistingDevices(
                DeviceUUID: string.Empty,
                IPAddress: string.Empty,
                Port: default,
                IsNew: default,
                Href: string.Empty);
        }

        public record DevicesNotFoundDTO(
            string IPAddress,
            string Ports,
            string Href);

        /// <summary>
        /// IsRunning defaults to false when it is not passed.
        /// </summary>
        public record ReportDetailsHeaderDTO(
            string ScanJobUUID,
            DateTime CreatedDateUTC,
            DateTime? FinishedDateUTC,
            int IPsScanned,
            int DevicesFound,
            string Name,
            double Completion,
            string Notes,
            int NumOfPorts,
            int NumOfNewDevices,
            int NumOfExistingDevices,
            int NumOfMissingDevices,
            bool IsRunning = false);
    }
}
