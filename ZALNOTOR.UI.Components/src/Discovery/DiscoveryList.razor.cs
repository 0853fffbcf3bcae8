/*
 * Shows network-discovered devices in a paged, sortable, filterable grid and lets the user export
 * or import the selected ones. GetDataBackgroundAsync pulls the discovered devices and the known
 * ENETs. It turns each device with a MAC address into a ModelWrapper flagged as new or registered,
 * and keeps the selection across refreshes by MAC. BuildRenderTree and its helper builders draw
 * the toolbar, progress bar, grid and paginator, with columns ordered and hidden by a column
 * layout manager. Importing starts a scan job, whose change events then drive the progress bar.
 */
using ZALNOTOR.UI.Components.Components.Tasks;
using ZenroRo.Core.Tools.Collections;
using ZenroRo.Elite.TotalClient.Abstractions.ENETv2;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using ZenroRo.Elite.TotalClient.Abstractions.ScannerV2;
using ZenroRo.FluentUI.Common;
using ZenroRo.FluentUI.Common.DataGrid;
using ZenroRo.FluentUI.Common.DataGrid.ColumnLayouts;
using ZenroRo.NetworkDiscovery.Abstractions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;
using System.Linq;
using System.Linq.Expressions;

namespace ZALNOTOR.UI.Components.Components.Discovery;

public class DiscoveryList : DataFetcherComponent<ValueList<DiscoveryList.ModelWrapper>>
{
    [Inject]
    private CEGlobalState CEGlobalState { get; set; }

    [Inject]
    private IEliteNavigationService _eliteNavigationService { get; set; }

    [Inject]
    private NavigationManager Navigation { get; set; }

    [Inject]
    private IColumnLayoutManagerFactory ColumnLayoutManagerFactory { get; set; }

    [Inject]
    private INetworkDiscoveryService networkDiscovery { get; set; }

    [Inject]
    private IScanningServiceV2 scanningService { get; set; }

    [Inject]
    private IENETServiceV2 eNETService { get; set; }

    [Parameter]
    public string ColumnLayoutKey { get; set; } = nameof(DiscoveryList);

    [Parameter]
    public Func<ColumnDTO, ColumnDTO> ColumnLayoutTransformation { get; set; } = x => x;

    [Parameter]
    public bool NavigateAfterImport { get; set; } = true;

    private IColumnLayoutManager columnLayoutManager;

    DownloadHidden _downloadhiddencontrol { get; set; }

    /// <summary>
    /// The four filter strings hold whatever the matching search box last sent; an empty string
    /// matches every row because Contains("") is true.
    /// </summary>
    private string identityNameFilter = string.Empty;
    private string mACFilter = string.Empty;
    private string iPV4Filter = string.Empty;
    private string iPV6Filter = string.Empty;
    /// <summary>
    /// Set by RegisterENETs; the scan job event handler only reacts to events whose ScanJobUUID
    /// equals this value.
    /// </summary>
    private string scanJobUUID = string.Empty;

    /// <summary>
    /// Each filter is a case-insensitive substring test on one property, and a row whose property
    /// is null passes that filter. For example, with mACFilter "aa:bb", a row with MAC
    /// "AA:BB:CC:01:02:03" is kept, and a row with no IPv6 address still passes any IPv6 filter.
    /// The result is rebuilt on every read from the current snapshot, or from an empty list when
    /// the snapshot is null.
    /// </summary>
    private IQueryable<ModelWrapper> FilteredItems => (GetDataSnapshot() ?? []).Where(x => x.DiscoveryItemModel.Identity?.Contains(identityNameFilter, StringComparison.CurrentCultureIgnoreCase) ?? true)
                                                                                .Where(x => x.DiscoveryItemModel.IPv4Address?.Contains(iPV4Filter, StringComparison.CurrentCultureIgnoreCase) ?? true)
                                                                                .Where(x => x.DiscoveryItemModel.IPv6Address?.Contains(iPV6Filter, StringComparison.CurrentCultureIgnoreCase) ?? true)
                                                                                .Where(x => x.DiscoveryItemModel.MACAddress?.Contains(mACFilter, StringComparison.CurrentCultureIgnoreCase) ?? true)
                                                                                .AsQueryable();

    /// <summary>
    /// The 150 is only a starting value, because BuildContent overwrites ItemsPerPage from
    /// CEGlobalState on every render.
    /// </summary>
    private readonly PaginationState pagination = new() { ItemsPerPage = 150 };

    /// <summary>
    /// Replaced wholesale by the grid's SelectedItemsChanged callback and again by
    /// GetDataBackgroundAsync, which swaps in the freshly fetched wrappers for the same MACs.
    /// </summary>
    private IEnumerable<ModelWrapper> SelectedItems = [];

    /// <summary>
    /// The InterfaceName column is a TemplateColumn with no Property expression, so it needs this
    /// explicit sort to stay sortable.
    /// </summary>
    private readonly GridSort<ModelWrapper> sortByInterfaceName = GridSort<ModelWrapper>.ByAscending(c => c.DiscoveryItemModel.InterfaceName);

    /// <summary>
    /// Non-string values are ignored, so the filter keeps its previous text.
    /// </summary>
    private void HandleNameFilter(ChangeEventArgs args)
    {
        if (args.Value is string s)
        {
            identityNameFilter = s;
        }
    }

    private void HandleIPV4Filter(ChangeEventArgs args)
    {
        if (args.Value is string s)
        {
            iPV4Filter = s;
        }
    }

    private void HandleIPV6Filter(ChangeEventArgs args)
    {
        if (args.Value is string s)
        {
            iPV6Filter = s;
        }
    }

    private void HandleMACFilter(ChangeEventArgs args)
    {
        if (args.Value is string s)
        {
            mACFilter = s;
        }
    }

    /// <summary>
    /// The layout manager and both event subscriptions must exist before anything renders, since
    /// BuildContent reads columnLayoutManager and Dispose unsubscribes from it.
    /// </summary>
    protected async override Task OnInitializedAsync()
    {
        columnLayoutManager = ColumnLayoutManagerFactory.Create<DiscoveryModel>(ColumnLayoutKey, ColumnLayoutTransformation);

        columnLayoutManager.SomethingChanged += ColumnLayoutManager_SomethingChanged;

        scanningService.ScanJobContentChanged += ScanJobService_ScanJobContentChanged;

        await base.OnInitializedAsync();
    }

    /// <summary>
    /// Raised by the scanning service for any scan job; batches that don't mention the job started
    /// by this component are ignored.
    /// </summary>
    private async Task ScanJobService_ScanJobContentChanged(object sender, ScanJobContentChangedEventArgDTO[] eventArgs)
    {
        if (eventArgs.Where(x => x.ScanJobUUID == scanJobUUID).Any())
        {
            var scanJobDetails = await scanningService.GetScanJobDetailsAsync(scanJobUUID, LifetimeCancellationToken);
            // The bar stays visible while the first detail entry has no FinishedUTC, meaning the
            // job is still running.
            DisplayProgressBar = scanJobDetails.Select(x => x.FinishedUTC).First() == null;
            // The event may arrive off the renderer's context, so the re-render is marshalled
            // through InvokeAsync.
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Any layout change, such as a column hidden or reordered, just re-renders the grid through
    /// InvokeAsync.
    /// </summary>
    private Task ColumnLayoutManager_SomethingChanged(object sender, EventArgs eventArgs) => InvokeAsync(StateHasChanged);

    /// <summary>
    /// Unsubscribing keeps the long-lived services from holding this component and calling
    /// StateHasChanged on it after disposal.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            columnLayoutManager.SomethingChanged -= ColumnLayoutManager_SomethingChanged;
            scanningService.ScanJobContentChanged -= ScanJobService_ScanJobContentChanged;
        }
        base.Dispose(disposing);
    }

    protected async override Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // Saved layout state is loaded only after the first render, so the first pass draws no
            // layout columns (BuildColumns skips them while IsLoading) and this extra
            // StateHasChanged shows them.
            await columnLayoutManager.LoadStateAsync(LifetimeCancellationToken);
            await InvokeAsync(StateHasChanged);
        }
        await base.OnAfterRenderAsync(firstRender);
    }
    /// <summary>
    /// Writes the selected wrappers, including their IsNew and IsRegistered flags, to a JSON
    /// download named "Auto Discovery" through the hidden download component captured in
    /// BuildRenderTree.
    /// </summary>
    public Task ButtonExportClick(MouseEventArgs mouseEventArgs)
    {
        return _downloadhiddencontrol.DownloadObjectAsJson(SelectedItems, "Auto Discovery");
    }

    /// <summary>
    /// Registers the selected devices by MAC and starts a scan for them. Automatic refresh is
    /// switched off first when the page will navigate away, so no background fetch runs during the
    /// navigation.
    /// </summary>
    private async Task RegisterENETs(EventArgs e)
    {
        if (NavigateAfterImport)
        {
            await SetAutomaticRefreshAsync(false);
        }

        var scanJob = await eNETService.CreateOrUpdateFromDiscoveryAndScanAsync(SelectedItems.Select(i => i.DiscoveryItemModel.MACAddress).ToArray(), LifetimeCancellationToken);

        // Stored even when no navigation follows, so the progress bar can track this job on the
        // same page.
        scanJobUUID = scanJob.ScanJobUUID;

        if (NavigateAfterImport) Navigation.NavigateTo(_eliteNavigationService.GetAreaDetails("ScanReports", scanJob.ScanJobUUID));
    }

    /// <summary>
    /// An empty list is the value shown before the first fetch. Change events from the discovery
    /// service or from the global state trigger a refetch.
    /// </summary>
    protected override Task<DataFetcherOptions> SetDataFetcherOptionsAsync(DataFetcherOptions options)
    {
        options.DefaultValue = [];

        options.AutomaticRefreshEvents =
        [
            CreateRefreshEvent(networkDiscovery),
            CreateRefreshEvent(CEGlobalState)
        ];

        return base.SetDataFetcherOptionsAsync(options);
    }

    /// <summary>
    /// Called for every (re)fetch; it rebuilds all wrappers and their flags from scratch.
    /// </summary>
    protected async override Task<ValueList<ModelWrapper>> GetDataBackgroundAsync(CancellationToken cancellationToken)
    {
        // The selection is remembered by MAC before the fetch, because the wrappers it refers to
        // are about to be replaced by new instances.
        var map = SelectedItems.Select(x => x.DiscoveryItemModel.MACAddress ?? string.Empty).ToHashSet();

        var temp = await networkDiscovery.GetDiscoveredAsync();

        var existing = await eNETService.GetENETsAsync();

        // Devices with a blank or whitespace MAC are dropped, since the MAC is the grid's row key
        // and the import identifier. IPv4Address falls back to IPAddresEndPoint when the device
        // reports no IPv4 address, and a null Unpack becomes an empty array so the Unpack column
        // can join it.
        DiscoveryModel[] mapped = [.. temp
            .Where(x => !string.IsNullOrWhiteSpace(x.MACAddress))
            .Select(x => new DiscoveryModel
            {
                MACAddress = x.MACAddress,
                IPv4Address = x.IPv4Address ?? x.IPAddresEndPoint,
                IPv6Address = x.IPv6Address,
                BoardName = x.BoardName,
                Identity = x.Identity,
                InterfaceName = x.InterfaceName,
                Platform = x.Platform,
                SoftwareID = x.SoftwareID,
                Unpack = x.Unpack ?? [],
                Uptime = x.Uptime,
                Version = x.Version
            })];

        // Filled only on the first fetch, from every discovered MAC, so nothing is new at first.
        // Later fetches mark as new any MAC that wasn't present in that first result.
        previouslyExistingUUIDs ??= [.. temp.Select(x => x.MACAddress)];

        // IsRegistered is true when some known ENET's IP address equals the row's IPv4 value,
        // including the endpoint fallback above, so a row without any IPv4 value is not matched.
        List<ModelWrapper> result =
            [.. mapped.Select(x => new ModelWrapper(x)
            {
                IsNew = !previouslyExistingUUIDs.Contains(x.MACAddress!),
                IsRegistered = existing.Select(e => e.ENETIPAddress).Contains(x.IPv4Address!)
            })];

        // Selected rows that vanished from the new fetch drop out of the selection, and those
        // still present are re-pointed at their new wrapper objects.
        SelectedItems = result.Where(x => map.Contains(x.DiscoveryItemModel.MACAddress!)).ToList();

        return result;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The download component sits outside the error boundary, so its captured reference
        // survives a failure inside the grid content.
        builder.OpenComponent<DownloadHidden>(0);
        builder.AddComponentReferenceCapture(1, component => _downloadhiddencontrol = (DownloadHidden)component);
        builder.CloseComponent();
        builder.OpenComponent<ECMErrorBoundary>(2);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)BuildContent);
        builder.CloseComponent();
    }

    private void BuildContent(RenderTreeBuilder builder)
    {
        // Read on each render so a change to the global page size applies without rebuilding the
        // component.
        pagination.ItemsPerPage = CEGlobalState.ItemsPerPage;

        builder.OpenComponent<FluentToolbar>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)BuildToolbar);
        builder.CloseComponent();

        builder.OpenComponent<FluentProgress>(2);
        builder.AddComponentParameter(3, "Visible", DisplayProgressBar);
        builder.CloseComponent();

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "style", "overflow-x: scroll;");
        builder.OpenComponent<FluentDataGrid<ModelWrapper>>(6);
        // Rows are keyed by MAC, so the grid matches rows across refetches even though every
        // wrapper is a new object.
        builder.AddComponentParameter(7, "ItemKey", (Func<ModelWrapper, object>)(i => i.DiscoveryItemModel.MACAddress));
        // The grid shows its loading state while either the data fetch or the column layout load
        // is still in progress.
        builder.AddComponentParameter(8, "Loading", IsLoading || columnLayoutManager.IsLoading);
        builder.AddComponentParameter(9, "Items", FilteredItems);
        builder.AddComponentParameter(10, "Pagination", pagination);
        builder.AddComponentParameter(11, "ResizableColumns", true);
        builder.AddAttribute(12, "ChildContent", (RenderFragment)BuildColumns);
        builder.CloseComponent();
        builder.CloseElement();

        // Shares the same PaginationState instance as the grid, which is how the paginator and
        // grid stay in step.
        builder.OpenComponent<FluentPaginator>(13);
        builder.AddComponentParameter(14, "State", pagination);
        builder.CloseComponent();
    }

    private void BuildToolbar(RenderTreeBuilder builder)
    {
        // Import is disabled when nothing is selected or when any selected row is already
        // registered, so a mixed selection can't be imported.
        builder.OpenComponent<FluentSecureButton>(0);
        builder.AddComponentParameter(1, "Policy", "Maintenance and Troubleshooting");
        builder.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<MouseEventArgs, Task>(RegisterENETs)));
        builder.AddComponentParameter(3, "Disabled", !SelectedItems.Any() || SelectedItems.Any(x => x.IsRegistered));
        builder.AddComponentParameter(4, "IconStart", (Icon)new Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size16.AddCircle());
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(content => content.AddContent(0, "Import")));
        builder.CloseComponent();

        // Passes this component as its only refresher; RegisterENETs turns the same refresh off
        // through SetAutomaticRefreshAsync.
        builder.OpenComponent<ButtonsAutomaticRefresh>(6);
        builder.AddComponentParameter(7, "AutomaticRefreshers", new IAutomaticRefresh[] { this });
        builder.CloseComponent();

        builder.OpenComponent<FluentSecureButton>(8);
        builder.AddComponentParameter(9, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<MouseEventArgs, Task>(ButtonExportClick)));
        builder.AddComponentParameter(10, "Disabled", !SelectedItems.Any());
        builder.AddComponentParameter(11, "IconStart", (Icon)new Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size20.SaveCopy());
        builder.AddAttribute(12, "ChildContent", (RenderFragment)(content => content.AddContent(0, "Export")));
        builder.CloseComponent();

        // Opens the layout editor; changes it makes come back through the SomethingChanged
        // handler.
        builder.OpenComponent<FluentColumnLayoutSettingButton>(13);
        builder.AddComponentParameter(14, "ColumnLayoutManager", columnLayoutManager);
        builder.CloseComponent();
    }

    private void BuildColumns(RenderTreeBuilder builder)
    {
        // Multiple selection writes straight into SelectedItems, which the toolbar reads to enable
        // or disable Import and Export.
        builder.OpenComponent<SelectColumn<ModelWrapper>>(0);
        builder.AddComponentParameter(1, "SelectMode", DataGridSelectMode.Multiple);
        builder.AddComponentParameter(2, "SelectedItems", SelectedItems);
        builder.AddComponentParameter(3, "SelectedItemsChanged", EventCallback.Factory.Create<IEnumerable<ModelWrapper>>(this, items => { SelectedItems = items; }));
        builder.CloseComponent();

        // Always shown and fixed after the selection column, outside the layout manager's control.
        AddPropertyColumn(builder, 10, c => c.IsRegistered ? "Yes" : "No", "Is Registered");

        // Columns appear in the manager's order. Hidden ones are skipped, and all are skipped
        // while the layout is still loading. Layout names not listed in the switch produce no
        // column.
        foreach (var column in columnLayoutManager.GetColumns())
        {
            if (columnLayoutManager.IsLoading || !column.Visible)
            {
                continue;
            }

            switch (column.ColumnName)
            {
                case "MACAddress":
                    // Only the MAC, Identity, IPv6 and IPv4 columns get a search box, and each
                    // marks itself Filtered while its filter text is not blank.
                    AddPropertyColumn(builder, 20, c => c.DiscoveryItemModel.MACAddress, "MAC", !string.IsNullOrWhiteSpace(mACFilter),
                        BuildSearchBox("MAC Address...", HandleMACFilter, () => mACFilter, value => mACFilter = value, () => mACFilter));
                    break;
                case "InterfaceName":
                    builder.OpenComponent<TemplateColumn<ModelWrapper>>(30);
                    builder.AddComponentParameter(31, "SortBy", sortByInterfaceName);
                    builder.AddComponentParameter(32, "Title", "InterfaceName");
                    builder.AddComponentParameter(33, "ChildContent", (RenderFragment<ModelWrapper>)(context => label =>
                    {
                        label.OpenComponent<FluentLabel>(0);
                        label.AddAttribute(1, "ChildContent", (RenderFragment)(text => text.AddContent(0, context.DiscoveryItemModel.InterfaceName)));
                        label.CloseComponent();
                    }));
                    builder.CloseComponent();
                    break;
                case "Identity":
                    AddPropertyColumn(builder, 40, c => c.DiscoveryItemModel.Identity, "Identity", !string.IsNullOrWhiteSpace(identityNameFilter),
                        BuildSearchBox("Identity name...", HandleNameFilter, () => identityNameFilter, value => identityNameFilter = value, () => identityNameFilter));
                    break;
                case "Version":
                    AddPropertyColumn(builder, 50, c => c.DiscoveryItemModel.Version, "Version");
                    break;
                case "Platform":
                    AddPropertyColumn(builder, 60, c => c.DiscoveryItemModel.Platform, "Platform");
                    break;
                case "Uptime":
                    AddPropertyColumn(builder, 70, c => c.DiscoveryItemModel.Uptime, "Uptime");
                    break;
                case "Unpack":
                    AddPropertyColumn(builder, 80, c => string.Join(", ", c.DiscoveryItemModel.Unpack), "Unpack");
                    break;
                case "BoardName":
                    AddPropertyColumn(builder, 90, c => c.DiscoveryItemModel.BoardName, "Board Name");
                    break;
                case "SoftwareID":
                    AddPropertyColumn(builder, 100, c => c.DiscoveryItemModel.SoftwareID, "Software ID");
                    break;
                case "IPv6Address":
                    AddPropertyColumn(builder, 110, c => c.DiscoveryItemModel.IPv6Address, "IPv6 Address", !string.IsNullOrWhiteSpace(iPV6Filter),
                        BuildSearchBox("IPV6 Address...", HandleIPV6Filter, () => iPV6Filter, value => iPV6Filter = value, () => iPV6Filter));
                    break;
                case "IPv4Address":
                    // IPv4 uses a dedicated IP address column type; the explicit Expression cast
                    // is needed because AddColumn takes a plain LambdaExpression.
                    AddColumn<PropertyColumnIPAddress<ModelWrapper>>(builder, 120, (Expression<Func<ModelWrapper, string>>)(c => c.DiscoveryItemModel.IPv4Address), "IPv4 Address", !string.IsNullOrWhiteSpace(iPV4Filter),
                        BuildSearchBox("IPV4 Address...", HandleIPV4Filter, () => iPV4Filter, value => iPV4Filter = value, () => iPV4Filter));
                    break;
            }
        }
    }

    /// <summary>
    /// Shorthand for the generic PropertyColumn, which infers the column's value type from the
    /// expression.
    /// </summary>
    private static void AddPropertyColumn<TProp>(RenderTreeBuilder builder, int sequence, Expression<Func<ModelWrapper, TProp>> property, string title, bool? filtered = null, RenderFragment? columnOptions = null)
        => AddColumn<PropertyColumn<ModelWrapper, TProp>>(builder, sequence, property, title, filtered, columnOptions);

    /// <summary>
    /// Each column opens a region at its own outer sequence number, so the inner sequence numbers 0
    /// to 6 can repeat across columns while the diff still tells the columns apart.
    /// </summary>
    private static void AddColumn<TColumn>(RenderTreeBuilder builder, int sequence, LambdaExpression property, string title, bool? filtered, RenderFragment? columnOptions) where TColumn : IComponent
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<TColumn>(0);
        // Leaving Filtered out, rather than passing false, keeps the column's own default when no
        // filter applies to it.
        if (filtered.HasValue)
        {
            builder.AddComponentParameter(1, "Filtered", filtered.Value);
        }
        builder.AddComponentParameter(2, "Property", property);
        builder.AddComponentParameter(3, "Sortable", (bool?)true);
        builder.AddComponentParameter(4, "Tooltip", true);
        builder.AddComponentParameter(5, "Title", title);
        if (columnOptions != null)
        {
            builder.AddComponentParameter(6, "ColumnOptions", columnOptions);
        }
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Returns a fragment that renders the search box inside a column's options panel and binds it
    /// to one filter field through the getter and setter passed in.
    /// </summary>
    private RenderFragment BuildSearchBox(string placeholder, Action<ChangeEventArgs> onInput, Func<string> getValue, Action<string> setValue, Expression<Func<string>> valueExpression) => builder =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "search-box");
        builder.OpenComponent<FluentSearch>(2);
        builder.AddComponentParameter(3, "Autofocus", true);
        // The oninput handler updates the filter on every keystroke, while ValueChanged stores the
        // committed value. Both write the same field.
        builder.AddComponentParameter(4, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, onInput));
        builder.AddComponentParameter(5, "Placeholder", placeholder);
        builder.AddComponentParameter(6, "Style", "width: 100%;");
        builder.AddComponentParameter(7, "Label", "Filter");
        // The box reads the field on each render, so a filter keeps its text when the options
        // panel is closed and reopened.
        builder.AddComponentParameter(8, "Value", getValue());
        builder.AddComponentParameter(9, "ValueChanged", EventCallback.Factory.Create<string>(this, value =>
        {
            setValue(value);
        }));
        builder.AddComponentParameter(10, "ValueExpression", valueExpression);
        builder.CloseComponent();
        builder.CloseElement();
    };

    /// <summary>
    /// Null until the first fetch; the ??= in GetDataBackgroundAsync depends on that null to run
    /// only once.
    /// </summary>
    private HashSet<string>? previouslyExistingUUIDs;

    /// <summary>
    /// Set only by the scan job event handler and read by BuildContent for the progress bar.
    /// </summary>
    private bool DisplayProgressBar = false;

    /// <summary>
    /// Wraps a discovery entry with the two per-fetch flags; both are init-only and set once when
    /// GetDataBackgroundAsync builds the wrapper.
    /// </summary>
    public record ModelWrapper(DiscoveryModel DiscoveryItemModel)
    {
        public bool IsNew { get; init; }

        public bool IsRegistered { get; init; }
    }
}
