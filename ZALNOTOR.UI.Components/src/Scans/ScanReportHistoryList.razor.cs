/*
 * Code-behind for a Blazor grid that lists the history of scan jobs. Users can filter the list by
 * name, select rows, and start, stop, delete or export the selected jobs. GetDataBackgroundAsync
 * fetches the history from the scanning service and wraps each job with an IsNew flag. It also
 * rebuilds the selection, and FilteredItems then narrows that snapshot by name. Data refreshes run
 * automatically on events from the scanning service and global state, and on demand after each
 * action. A column layout manager is created during initialization, loaded after the first render
 * and unsubscribed on dispose.
 */
using ZALNOTOR.UI.Components.Components.Tasks;

using ZenroRo.Core.Tools.Collections;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using ZenroRo.Elite.TotalClient.Abstractions.ScannerV2;
using ZenroRo.FluentUI.Common;
using ZenroRo.FluentUI.Common.DataGrid;
using ZenroRo.FluentUI.Common.DataGrid.ColumnLayouts;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;
using static Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size20;
using static Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size24;

namespace ZALNOTOR.UI.Components.Components.Scans;

public partial class ScanReportHistoryList
{
    /// <summary>
    /// Pairs a scan job with an IsNew flag, which is set when the job's UUID was absent from the
    /// first history fetch.
    /// </summary>
    public record ModelWrapper(ScanJobListModel ScanListModel)
    {
        public bool IsNew { get; set; }
    }

    [Parameter]
    public string ColumnLayoutKey { get; set; } = "DisplayDeviceList";
    [Parameter]
    public Func<ColumnDTO, ColumnDTO> ColumnLayoutTransformation { get; set; } = (x => x);

    [Inject]
    private CEGlobalState CEGlobalState { get; set; }
    [Inject]
    private IScanningServiceV2 ScanningServiceV2 { get; set; }
    [Inject]
    private IEliteNavigationService NavigationService { get; set; }

    [Inject]
    private IColumnLayoutManagerFactory ColumnLayoutManagerFactory { get; set; }
    private IColumnLayoutManager columnLayoutManager;

    private string nameFilter = string.Empty;
    /// <summary>
    /// Reassigned on every fetch with the new wrapper instances whose UUIDs were selected before,
    /// so the selection survives a refresh.
    /// </summary>
    private IEnumerable<ModelWrapper> SelectedItems = Array.Empty<ModelWrapper>();

    private SelectColumn<ModelWrapper> selectColumn;

    private readonly PaginationState pagination = new ()
    {
        ItemsPerPage = 1
    };

    private readonly GridSort<ModelWrapper> sortByUUID = GridSort<ModelWrapper>
        .ByAscending(c => c.ScanListModel.ScanJobUUID);
    private readonly GridSort<ModelWrapper> sortByName = GridSort<ModelWrapper>
        .ByAscending(c => c.ScanListModel.Name);
    private readonly GridSort<ModelWrapper> sortByPercentComplete = GridSort<ModelWrapper>
        .ByAscending(c => c.ScanListModel.PercentComplete);

    /// <summary>
    /// Falls back to an empty list when there is no snapshot. Rows with a null Name are always
    /// excluded, even when the filter is empty. Matching ignores case under the current culture, so
    /// a filter of "net" keeps "Subnet Scan".
    /// </summary>
    private IQueryable<ModelWrapper> FilteredItems =>
        (GetDataSnapshot()
         ?? new ValueList<ModelWrapper>())
        .Where(
            x => x.ScanListModel.Name is not null && x.ScanListModel.Name.Contains(nameFilter, StringComparison.CurrentCultureIgnoreCase)).AsQueryable();

    protected override async Task OnInitializedAsync()
    {
        // Created here because the ColumnLayoutKey and ColumnLayoutTransformation parameters are
        // already assigned; the saved layout state itself is loaded only after the first render.
        columnLayoutManager = ColumnLayoutManagerFactory.Create<ScanJobListModel>(
            ColumnLayoutKey, ColumnLayoutTransformation
        );
        columnLayoutManager.SomethingChanged += ColumnLayoutManager_SomethingChanged;

        await base.OnInitializedAsync();
    }

    /// <summary>
    /// InvokeAsync moves the re-render onto the renderer's synchronization context, since the event
    /// may be raised from another thread.
    /// </summary>
    private Task ColumnLayoutManager_SomethingChanged(object sender, EventArgs eventArgs) => InvokeAsync(StateHasChanged);

    protected override void Dispose(bool disposing)
    {
        // Detaching the handler stops the manager from keeping the component alive or re-rendering
        // it after disposal.
        if (disposing)
            columnLayoutManager.SomethingChanged -= ColumnLayoutManager_SomethingChanged;

        base.Dispose(disposing);
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // Loads the stored layout once and then re-renders so the grid picks it up.
            await columnLayoutManager.LoadStateAsync(LifetimeCancellationToken);
            await InvokeAsync(StateHasChanged);
        }

        await base.OnAfterRenderAsync(firstRender);
    }

    private Task ButtonRefresh(MouseEventArgs mouseEventArgs)
    {
        ManualRefreshDataAsync();
        return Task.CompletedTask;
    }

    private async Task DeleteScanReportsAsync(MouseEventArgs mouseEventArgs)
    {
        // UUIDs are copied up front because a background refresh may replace SelectedItems while
        // the sequential awaits run.
        string[] uuids = SelectedItems.Select(x => x.ScanListModel.ScanJobUUID).ToArray();

        foreach (string uuid in uuids)
        {
            await ScanningServiceV2.RemoveScanJobAsync(uuid, CancellationToken.None);
        }

        ManualRefreshDataAsync();
    }

    private async Task StartScanJobAsync(MouseEventArgs mouseEventArgs)
    {
        string[] uuids = SelectedItems.Select(x => x.ScanListModel.ScanJobUUID).ToArray();

        foreach (string uuid in uuids)
        {
            await ScanningServiceV2.StartScanJobAsync(uuid, CancellationToken.None);
        }
        ManualRefreshDataAsync();
    }

    private async Task StopScanJobAsync(MouseEventArgs mouseEventArgs)
    {
        foreach (ModelWrapper devicesModel in SelectedItems)
        {
            await ScanningServiceV2.StopScanJobAsync(devicesModel.ScanListModel.ScanJobUUID, CancellationToken.None);
        }

        ManualRefreshDataAsync();
    }

    private void HandleCollectionNameFilter(ChangeEventArgs args)
    {
        // Values that are not strings are ignored and leave the current filter unchanged.
        if (args.Value is string filter)
            nameFilter = filter;
    }

    private void HandleClear()
    {
        // Only a blank filter is normalized: "  " becomes empty, while a filter with text is kept.
        if (string.IsNullOrWhiteSpace(nameFilter))
        {
            nameFilter = string.Empty;
        }
    }

    private DownloadHidden downloadHiddenControls;

    /// <summary>
    /// Serializes the selected wrappers, including IsNew, under the name "Scanreport".
    /// </summary>
    private Task ButtonExportClick(MouseEventArgs mouseEventArgs)
        => downloadHiddenControls.DownloadObjectAsJson(SelectedItems, "Scanreport");

    protected override Task<DataFetcherOptions> SetDataFetcherOptionsAsync(DataFetcherOptions options)
    {
        options.DefaultValue = new ValueList<ModelWrapper>();
        options.AutomaticRefreshEvents = [
            CreateRefreshEvent(ScanningServiceV2),
            CreateRefreshEvent(CEGlobalState)
        ];
        return base.SetDataFetcherOptionsAsync(options);
    }

    /// <summary>
    /// Filled only on the first fetch; any job that shows up later stays flagged new for the
    /// component's lifetime.
    /// </summary>
    private HashSet<string> previouslyExistingUUIDs;

    protected override async Task<ValueList<ModelWrapper>> GetDataBackgroundAsync(CancellationToken cancellationToken)
    {
        // Selected UUIDs are captured before the fetch so the selection can be rebuilt against the
        // new wrappers.
        HashSet<string> map = SelectedItems.Select(x => x.ScanListModel.ScanJobUUID).ToHashSet();
        IReadOnlyList<GetScanJobHistoryResponseDTO> scanJobDTOs = await ScanningServiceV2.GetScanJobHistoryAsync(CancellationToken.None);

        previouslyExistingUUIDs ??= [.. scanJobDTOs.Select(x => x.ScanJobUUID)];

        ValueList<ModelWrapper> lst = (from d in scanJobDTOs
                                       select new ScanJobListModel
                                       {
                                           ScanJobUUID = d.ScanJobUUID,
                                           Name = d.Name,
                                           Notes = d.Notes,
                                           CreatedUTC = d.CreatedUTC,
                                           FinishedUTC = d.FinishedUTC,
                                           PercentComplete = d.PercentComplete / 100,
                                           NumberOfAddresses = d.NumberOfAddresses,
                                           NumberOfPorts = d.NumberOfPorts,
                                           NumberOfNewDevices = d.NumberOfNewDevices,
                                           NumberOfExistingDevices = d.NumberOfExistingDevices,
                                           NumberOfMissingDevices = d.NumberOfMissingDevices,
                                           IsRunning = d.IsRunning
                                       }
            into x
                                       select new ModelWrapper(x)
                                       {
                                           // For example, if the first fetch returned A and B and
                                           // a later one returns A, B and C, only C is marked new.
                                           IsNew = !previouslyExistingUUIDs.Contains(x.ScanJobUUID)
                                       })?.ToList()!;

        // Selected jobs that no longer appear in the history drop out of the selection.
        SelectedItems = lst.Where(x => map.Contains(x.ScanListModel.ScanJobUUID)).ToList();

        return lst;
    }
}
