using ZALNOTOR.UI.Components.Components.Common;
using ZALNOTOR.UI.Components.Components.Misc.Dialogs;
using ZALNOTOR.UI.Components.Components.Networks.Dialogs;
using ZALNOTOR.UI.Components.Components.Tasks;
using ZenroRo.Core.Tools;
using ZenroRo.Core.Tools.Collections;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using ZenroRo.Elite.TotalClient.Abstractions.Networks;
using ZenroRo.FluentUI.Common;
using ZenroRo.FluentUI.Common.DataGrid.ColumnLayouts;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;

namespace ZALNOTOR.UI.Components.Components.Networks;

/// <summary>
/// The network ranges grid: add, edit, delete and export ranges, one row per range.
/// </summary>
public partial class NetworkList : DataFetcherComponent<ValueList<NetworkRangeModel>>
{
    [Parameter]
    public string ColumnLayoutKey { get; set; } = nameof(NetworkList);

    [Inject]
    private INetworkRangeServiceV2 _networkRangeService { get; set; } = default!;

    [Inject]
    private INetworkDialogFactory NetworkDialogFactory { get; set; } = default!;

    [Inject]
    private IEliteNavigationService _eliteNavigationService { get; set; } = default!;

    [Inject]
    private CEGlobalState CEGlobalState { get; set; } = default!;

    [Inject]
    private IDialogService DialogService { get; set; } = default!;

    [Inject]
    private IColumnLayoutManagerFactory ColumnLayoutManagerFactory { get; set; } = default!;

    private DownloadHidden? _downloadhiddencontrol { get; set; }

    private IColumnLayoutManager columnLayoutManager = default!;

    private readonly PaginationState pagination = new PaginationState { ItemsPerPage = 150 };
    private IEnumerable<NetworkRangeModel> SelectedItems = Array.Empty<NetworkRangeModel>();

    private IQueryable<NetworkRangeModel> loRanges => (GetDataSnapshot() ?? new()).AsQueryable();

    protected override async Task OnInitializedAsync()
    {
        columnLayoutManager = ColumnLayoutManagerFactory.Create<NetworkRangeModel>(ColumnLayoutKey, dto => dto);
        ((ISimpleRefreshEvent)columnLayoutManager).SomethingChanged += ColumnLayoutManager_SomethingChanged;
        await base.OnInitializedAsync();
    }

    private Task ColumnLayoutManager_SomethingChanged(object sender, EventArgs eventArgs) => InvokeAsync(StateHasChanged);

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            ((ISimpleRefreshEvent)columnLayoutManager).SomethingChanged -= ColumnLayoutManager_SomethingChanged;
        }

        base.Dispose(disposing);
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            await columnLayoutManager.LoadStateAsync(LifetimeCancellationToken);
            await InvokeAsync(StateHasChanged);
        }

        await base.OnAfterRenderAsync(firstRender);
    }

    protected override Task<DataFetcherOptions> SetDataFetcherOptionsAsync(DataFetcherOptions options)
    {
        options.DefaultValue = new();
        options.AutomaticRefreshEvents = [CreateRefreshEvent(_networkRangeService), CreateRefreshEvent(CEGlobalState)];
        return base.SetDataFetcherOptionsAsync(options);
    }

    protected override async Task<ValueList<NetworkRangeModel>> GetDataBackgroundAsync(CancellationToken cancellationToken)
    {
        // Rows are rebuilt on every fetch, so the selection is carried over by UUID.
        var previouslyselected = SelectedItems.Select(x => x.NetworkRangeUUID).ToHashSet();

        var data = (await _networkRangeService.GetNetworkRangesAsync(cancellationToken))
            .Select(n => new NetworkRangeModel
            {
                NetworkRangeUUID = n.NetworkRangeUUID,
                NetworkRangeName = n.NetworkRangeName,
                NetworkRangeCode = n.NetworkRangeCode,
                NetworkRangeNotes = n.NetworkRangeNotes,
                IPAddressStartScan = n.IPAddressStartScan,
                IPAddressEndScan = n.IPAddressEndScan,
                AutoSenseLocalNetork = n.AutoSenseLocalNetork,
                ScanPorts = n.ScanPorts,
                IncludedInAutoScanning = n.IncludedInAutoScanning,
                AddedUTC = n.AddedUTC,
                UpdatedUTC = n.UpdatedUTC,
                UseDefaultPorts = n.UseDefaultPorts,
            }).ToArray();

        SelectedItems = data.Where(x => previouslyselected.Contains(x.NetworkRangeUUID)).ToArray();

        return new ValueList<NetworkRangeModel>(data);
    }

    public Task ButtonExportClick(MouseEventArgs mouseEventArgs)
    {
        return _downloadhiddencontrol!.DownloadObjectAsJson(SelectedItems, "NetworkRanges");
    }

    private async Task AddNetworkRangeAsync()
    {
        var result = await NetworkDialogFactory.OpenAddDialogAsync(LifetimeCancellationToken);
        if (result.Data is not null && result.Cancelled != true)
        {
            ManualRefreshDataAsync();
        }
    }

    private async Task EditNetworkRangeAsync()
    {
        var selected = SelectedItems.FirstOrDefault();
        if (selected is not null)
        {
            var result = await NetworkDialogFactory.OpenEditDialogAsync(selected.NetworkRangeUUID, LifetimeCancellationToken);
            if (result.Data is not null && result.Cancelled != true)
            {
                ManualRefreshDataAsync();
            }
        }
    }

    private async Task DeleteNetworkRangesAsync()
    {
        var parameters = new DialogParameters
        {
            Title = $"Confirmation",
            PrimaryAction = "OK",
            SecondaryAction = "Cancel",
            TrapFocus = true,
            Modal = true,
            PreventScroll = true
        };

        var dialog = await DialogService.ShowDialogAsync<ConfirmDialog>(new ConfirmModel("Delete the selected network ranges?"), parameters);
        var result = await dialog.Result;
        if (!result.Cancelled)
        {
            await _networkRangeService.RemoveNetworkRangesAsync(SelectedItems.Select(x => x.NetworkRangeUUID).ToArray(), CancellationToken.None);
            ManualRefreshDataAsync();
        }
    }
}
