/*
 * Shows the ENETs in a paged grid whose rows come from the base data fetcher, which refreshes them
 * on events from the device service, the ENET service and the global state. GetDataBackgroundAsync
 * turns each ENET record into a row model and keeps the selection across refreshes by matching
 * ENETUUID. Column layout state is loaded after the first render, and layout changes trigger a
 * re-render through a subscription that Dispose removes. The actions work on the selected rows:
 * export them as JSON, publish a design to their devices, delete those with no devices, or edit
 * the first one.
 */
using ZALNOTOR.UI.Components.Components.Common;
using ZALNOTOR.UI.Components.Components.ENETs.Dialogs;
using ZALNOTOR.UI.Components.Components.Misc;
using ZALNOTOR.UI.Components.Components.Misc.Dialogs;
using ZALNOTOR.UI.Components.Components.Tasks;
using ZenroRo.Core.Tools;
using ZenroRo.Core.Tools.AsyncEvent;
using ZenroRo.Core.Tools.Collections;
using ZenroRo.Elite.TotalClient.Abstractions;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2;
using ZenroRo.Elite.TotalClient.Abstractions.DeviceV2;
using ZenroRo.Elite.TotalClient.Abstractions.ENETv2;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using ZenroRo.FluentUI.Common;
using ZenroRo.FluentUI.Common.DataGrid.ColumnLayouts;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;

namespace ZALNOTOR.UI.Components.Components.ENETs;

public partial class
    ENETList : DataFetcherComponent<ValueList<ENETListModel>>
{
    /// <summary>
    /// Passed to the layout manager factory in OnInitializedAsync as the key under which the column
    /// layout is kept.
    /// </summary>
    [Parameter]
    public string ColumnLayoutKey { get; set; } = nameof(ENETList);

    /// <summary>
    /// The default is the identity function, so every column is left as the factory describes it.
    /// </summary>
    [Parameter]
    public Func<ColumnDTO, ColumnDTO> ColumnLayoutTransformation { get; set; } = dto => dto;

    [Inject]
    private IDeviceServiceV2 deviceService { get; set; } = default!;

    [Inject]
    private IEliteNavigationService _eliteNavigationService { get; set; } = default!;

    [Inject]
    private CEGlobalState CEGlobalState { get; set; } = default!;

    [Inject]
    private IDialogService DialogService { get; set; } = default!;

    [Inject]
    private IENETDialogFactory ENETDialogFactory { get; set; } = default!;

    [Inject]
    private IDesignCollectionServiceV2 DesignCollectionService { get; set; } = default!;

    [Inject]
    private IColumnLayoutManagerFactory ColumnLayoutManagerFactory { get; set; } = default!;

    [Inject]
    private IDesignPickerDialogFactory DesignPickerDialogFactory { get; set; } = default!;

    [Inject]
    private IENETServiceV2 eNETService { get; set; } = default!;

    [Inject]
    private NavigationManager NavigationManager { get; set; } = default!;

    private DownloadHidden? _downloadhiddencontrol { get; set; }

    private IColumnLayoutManager columnLayoutManager = default!;

    /// <summary>
    /// Grid paging state, with 150 rows on each page.
    /// </summary>
    private readonly PaginationState pagination = new PaginationState { ItemsPerPage = 150 };
    /// <summary>
    /// Starts empty, and GetDataBackgroundAsync replaces it with the matching rows from each new
    /// fetch.
    /// </summary>
    private IEnumerable<ENETListModel> SelectedItems = Array.Empty<ENETListModel>();

    /// <summary>
    /// Falls back to an empty list when no data snapshot exists yet, so the grid always gets a
    /// queryable.
    /// </summary>
    private IQueryable<ENETListModel> loEnets => (GetDataSnapshot() ?? new()).AsQueryable();

    /// <inheritdoc />
    protected override async Task OnInitializedAsync()
    {
        // Created here rather than earlier because Blazor sets the ColumnLayoutKey and
        // ColumnLayoutTransformation parameters before OnInitializedAsync runs.
        columnLayoutManager = ColumnLayoutManagerFactory.Create<ENETListModel>(ColumnLayoutKey, ColumnLayoutTransformation);

        ((ISimpleRefreshEvent)columnLayoutManager).SomethingChanged += ColumnLayoutManager_SomethingChanged;

        await base.OnInitializedAsync();
    }

    private Task ColumnLayoutManager_SomethingChanged(object sender, EventArgs eventArgs)
    {
        // InvokeAsync moves the re-render onto the renderer's context, since the event may be
        // raised from another thread.
        return InvokeAsync(StateHasChanged);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            ((ISimpleRefreshEvent)columnLayoutManager).SomethingChanged -= ColumnLayoutManager_SomethingChanged;
        }

        base.Dispose(disposing);
    }

    /// <inheritdoc />
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // The saved layout is loaded only once, after the first render, and the component then
            // re-renders so the grid shows the loaded columns.
            await columnLayoutManager.LoadStateAsync(LifetimeCancellationToken);
            await InvokeAsync(StateHasChanged);
        }

        await base.OnAfterRenderAsync(firstRender);
    }

 

    protected override Task<DataFetcherOptions> SetDataFetcherOptionsAsync(DataFetcherOptions options)
    {
        // An empty list as the default value means the grid has rows to bind to before the first
        // fetch completes.
        options.DefaultValue = new();
        options.AutomaticRefreshEvents = new[]
        {
            CreateRefreshEvent(deviceService),
            CreateRefreshEvent(eNETService),
            CreateRefreshEvent(CEGlobalState),
        };

        return base.SetDataFetcherOptionsAsync(options);
    }

    protected override async Task<ValueList<ENETListModel>> GetDataBackgroundAsync(CancellationToken cancellationToken)
    {
        // Captures the selected UUIDs before the rows are rebuilt as new instances.
        var previouslyselected =
            SelectedItems
            .Select(x => x.ENETUUID).ToHashSet();


        // Each ENET becomes one row. For example, physical addresses ["A","B"] become "A, B", and
        // three devices of which two are Available give NumberOfDevices 3 and DevicesOnline 2.
        var data = (await eNETService.GetENETsAsync(cancellationToken))
            .Select(e => new ENETListModel
            {
                ENETUUID = e.ENETUUID,
                IPAddress = e.ENETIPAddress,
                Name = e.ENETName,
                Code = e.ENETCode,
                PhysicalAddress = string.Join(", ", e.ENETPhysicalAddresses),
                PortsInUse = string.Join(", ", e.PortsInUse),
                NumberOfDevices = e.DeviceMiniDTOs.Count(),
                DevicesOnline = e.DeviceMiniDTOs.Count(d => d.DeviceStatus == DeviceStatusV2.Available)
            }).ToArray();

        // Points the selection at the new row instances, and selected ENETs missing from the new
        // data drop out of it.
        SelectedItems = data
    .Where(x => previouslyselected.Contains(x.ENETUUID))
    .ToArray();

        return data;
    }

    public Task ButtonExportClick(MouseEventArgs mouseEventArgs)
    {
        
        return _downloadhiddencontrol!.DownloadObjectAsJson(SelectedItems, "ENETs");
    }

    private async Task UploadToDevice()
    {

        var devices = await deviceService.GetDevicesAsync(CancellationToken.None);
        // Picks the devices whose ENet IP address equals the IP address of any selected ENET.
        var _data = devices.Where(d => SelectedItems.Select(e => e.IPAddress).Contains(d.ENet.IPAddress)).ToArray();


        ArgumentNullException.ThrowIfNull(_data, nameof(_data));
        var result = await DesignPickerDialogFactory.OpenDesignPickerDialogAsync(CancellationToken.None);
        // Nothing happens if the picker is cancelled or returns no design, and nothing happens
        // either for a design without a collection UUID.
        if (result.Data is not null && result.Cancelled != true)
        {
            var design = result.Data;

            if (design.DesignCollectionUUID is not null)
            {
                var designCollection = await DesignCollectionService.GetDesignCollectionAsync(design.DesignCollectionUUID, CancellationToken.None);

                // Opens the publish job list for the design's collection, limited to the devices
                // matched above.
                NavigationManager.NavigateTo(_eliteNavigationService.GetDesignPublishJobList(designCollection.DesignCollectionUUID,
             _data.Select(x => x.DeviceUUID).ToArray()
             ), false, false);
            }
            
        }
    }

    private async Task DeleteENET()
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

        var model = new ConfirmModel($"Delete selected enets without devices?");

        IDialogReference dialog = await DialogService.ShowDialogAsync<ConfirmDialog>(model, parameters);

        DialogResult? dr = await dialog.Result;
        if (!dr.Cancelled)
        {
            // Messages from an earlier delete are cleared only when this one is confirmed.
            actionResults.Clear();

            // Only ENETs with no devices are removed. With A (0 devices) and B (2 devices)
            // selected, A is deleted and a message is added for B.
            var todelete = SelectedItems
                .Where(d => d.NumberOfDevices < 1)
                .Select(d => d.ENETUUID)
                .ToArray();

            var couldNotDelete = SelectedItems
                .Where(d => d.NumberOfDevices > 0)
                .Select(d => d.Name)
                .ToArray();

            await eNETService.RemoveENETsAsync(todelete, CancellationToken.None);

            actionResults.AddRange(couldNotDelete.Select(x => $"Could not delete {x}: Please remove all devices connected to ENET before deleting"));
        }

        // A refresh is requested whether the dialog was confirmed or cancelled.
        ManualRefreshDataAsync();
    }

    /// <summary>
    /// Messages for the ENETs that the last confirmed delete skipped.
    /// </summary>
    private readonly List<string> actionResults = new();

    private async Task EditEnetDetailsAsync()
    {
        // Only the first selected ENET is edited, and nothing happens when the selection is empty.
        var xx = SelectedItems.FirstOrDefault();
        if (xx is not null)
        {
            var result = await ENETDialogFactory.OpenEditDialogAsync(xx.ENETUUID, LifetimeCancellationToken);
            if (result.Data is not null && result.Cancelled != true)
            {
                // The list is refreshed only when the dialog returns data and is not cancelled.
                this.ManualRefreshDataAsync();
            }
        }
    }

    private string ParseMAC(string rawMAC)
    {
        if (!string.IsNullOrWhiteSpace(rawMAC))
        {
            // Input that already contains a colon is returned unchanged. Otherwise a colon is
            // added after every two characters and the trailing one is trimmed, so "AABBCC"
            // becomes "AA:BB:CC" and "ABC" becomes "AB:C".
            return rawMAC.Contains(':') ? rawMAC : (System.Text.RegularExpressions.Regex.Replace(rawMAC, ".{2}", "$0:").TrimEnd(':'));
        }

        // Null, empty or whitespace input yields null.
        return null;
    }
}
