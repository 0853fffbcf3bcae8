/*
 * Shows a paged, filterable grid of devices from which the user selects several and follows a
 * toolbar link to an update-job page that carries their UUIDs. The base data fetcher calls
 * GetDataBackgroundAsync to load devices, which are flattened into ModelWrapper rows, and is set
 * to refresh automatically on events from the global state and the device service. Each render
 * takes the current snapshot, passes it through ApplyFilter using the text and status filter
 * fields that the column header controls write, and hands the result to a FluentDataGrid. Which
 * columns appear, and in what order, comes from a column layout manager that is created at
 * initialization and loaded after the first render. Selection lives in SelectedItems and SelectAll
 * and is carried across reloads by device UUID.
 */
using ZALNOTOR.UI.Components.Components.Common;
using ZALNOTOR.UI.Components.Components.Common.Property;
using ZenroRo.Core.Tools.AsyncEvent;
using ZenroRo.Core.Tools.Collections;
using ZenroRo.Elite.TotalClient.Abstractions.CommonV2;
using ZenroRo.Elite.TotalClient.Abstractions.DeviceV2;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using ZenroRo.Elite.TotalClient.Abstractions.RemoteServicesV2;
using ZenroRo.Elite.TotalClient.Abstractions.SubscriptionsV2;
using ZenroRo.FluentUI.Common;
using ZenroRo.FluentUI.Common.DataGrid.ColumnLayouts;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;
using Microsoft.FluentUI.AspNetCore.Components;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Icons = Microsoft.FluentUI.AspNetCore.Components.Icons;

namespace ZALNOTOR.UI.Components.Components.Devices;

/// <summary>
/// The render tree is built by hand in BuildRenderTree rather than from markup, and the generic
/// argument is the type of the snapshot that GetDataSnapshot returns.
/// </summary>
public class UpdateHardware : DataFetcherComponent<ValueList<UpdateHardware.ModelWrapper>>
{
    /// <summary>
    /// DataGrid
    /// </summary>
    public record ModelWrapper(UpdateHardwareListModel DeviceListModel);
    /// <summary>
    /// Set by the component reference capture in BuildRenderTree, which is only emitted once a
    /// snapshot exists, so this stays null until the grid has rendered with data.
    /// </summary>
    FluentDataGrid<ModelWrapper> dataGrid;
    /// <summary>
    /// Always replaced with a new sequence rather than changed in place, and rebuilt after every
    /// fetch so that it holds row instances from the latest snapshot.
    /// </summary>
    IEnumerable<ModelWrapper> SelectedItems { get; set; } = Array.Empty<ModelWrapper>();


    [Inject]
    CEGlobalState CEGlobalState { get; set; }
    [Inject]
    IDeviceServiceV2 DeviceService { get; set; }
    [Inject]
    ILogger<UpdateHardware> Logger { get; set; }
    [Inject]
    IEliteNavigationService EliteNavigationService { get; set; }
    [Inject]
    Dialogs.IDeviceDialogFactory DeviceDialogFactory { get; set; }
    [Inject]
    global::ZenroRo.FluentUI.Common.DataGrid.ColumnLayouts.IColumnLayoutManagerFactory ColumnLayoutManagerFactory { get; set; }

    [Inject]
    IDeviceVersionServiceV2 DeviceVersionService { get; set; }

    [Inject]
    IRemoteServiceV2 remoteService { get; set; }

    [Inject]
    IDialogService DialogService { get; set; }


    /// <summary>
    /// Local Device Filters
    /// </summary>
    List<DeviceStatusV2> _deviceStatusFilterCopy { get; set; } = new List<DeviceStatusV2>();

    /// <summary>
    /// The grid and the paginator share this one instance so that both show the same page; the 150
    /// set here is overwritten by CEGlobalState.ItemsPerPage on every render.
    /// </summary>
    PaginationState pagination = new PaginationState { ItemsPerPage = 150 };

    /// <summary>
    /// Nullable to match the header checkbox of SelectColumn; HandleSelectedItemsChanged only
    /// writes true or false, while HandleSelectAllChanged stores whatever the header sends.
    /// </summary>
    bool? SelectAll { get; set; } = false;
    /// <summary>
    /// Text filters are written on each keystroke by the header search boxes; an empty string
    /// switches the matching filter off in ApplyFilter.
    /// </summary>
    private string nameFilter = string.Empty;
    private string iPFilter = string.Empty;
    private string uuidFilter = string.Empty;

    private CancellationTokenSource componentSource { get; set; } = new CancellationTokenSource();

    /// <summary>
    /// Storage key for this grid's column layout. It is read only in OnInitializedAsync, so a later
    /// change to this parameter has no effect on the manager already created.
    /// </summary>
    [Parameter]
    public string ColumnLayoutKey { get; set; } = "DisplayDeviceList";

    /// <summary>
    /// Passed to the layout manager factory together with the key; the default identity function
    /// leaves each ColumnDTO unchanged.
    /// </summary>
    [Parameter]
    public Func<ColumnDTO, ColumnDTO> ColumnLayoutTransformation { get; set; } = x => x;

    /// <summary>
    /// Assigned in OnInitializedAsync; every render path and Dispose dereference it, so they rely
    /// on initialization having run first.
    /// </summary>
    private IColumnLayoutManager columnLayoutManager;

    /// <summary>
    /// Wraps a key selector as an ascending GridSort for the SortBy parameter of a TemplateColumn.
    /// </summary>
    GridSort<ModelWrapper> SortMaker<U>(Expression<Func<ModelWrapper, U>> expression) => GridSort<ModelWrapper>.ByAscending(expression);

    /// <summary>
    /// OnInitializedAsync
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // Created before the base initialization so the manager already exists when any later
        // render reads it.
        columnLayoutManager = ColumnLayoutManagerFactory.Create<UpdateHardwareListModel>(ColumnLayoutKey, ColumnLayoutTransformation);

        // when the column layout manager changes its column layout, refresh the UI
        columnLayoutManager.SomethingChanged += ColumnLayoutManager_SomethingChanged;

        await base.OnInitializedAsync();
    }

    /// <summary>
    /// InvokeAsync runs StateHasChanged on the component's dispatcher, whichever thread the manager
    /// raised the event from.
    /// </summary>
    private Task ColumnLayoutManager_SomethingChanged(object sender, EventArgs eventArgs)
        => InvokeAsync(StateHasChanged);

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Layout state is loaded only after the first render. Until it finishes, the grid is shown
        // as loading and BuildColumns emits only the selection column.
        if (firstRender)
        {
            await columnLayoutManager.LoadStateAsync(LifetimeCancellationToken);
            // An explicit re-render so that the loaded columns replace the empty set, without
            // depending on the manager raising SomethingChanged.
            await InvokeAsync(StateHasChanged);
        }

        await base.OnAfterRenderAsync(firstRender);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Detaches the handler so that the manager's event no longer calls StateHasChanged on
            // this component after it has been disposed.
            columnLayoutManager.SomethingChanged -= ColumnLayoutManager_SomethingChanged;
        }

        base.Dispose(disposing);
    }

    private void HandleNameFilter(ChangeEventArgs args)
    {
        // Only string values are taken; any other value leaves the previous filter text in place.
        // The same rule applies to the IP and UUID handlers below.
        if (args.Value is string stringValue)
        {
            nameFilter = stringValue;
        }
    }
    private void HandleiPFilter(ChangeEventArgs args)
    {
        if (args.Value is string stringValue)
        {
            iPFilter = stringValue;
        }
    }
    private void HandleUUIDFilter(ChangeEventArgs args)
    {
        if (args.Value is string stringValue)
        {
            uuidFilter = stringValue;
        }
    }


    /// <summary>
    /// Adds the status when its box is ticked and removes it when unticked. A list that becomes
    /// empty is stored as null, which both ApplyFilter and StatusFilterCheck read as no status
    /// filter. For example, ticking Online and then Offline gives [Online, Offline], and unticking
    /// both leaves null.
    /// </summary>
    protected void OnStatusFilterChanged(DeviceStatusV2 x, bool isVisible)
    {
        var tempStatusList = _deviceStatusFilterCopy ?? new List<DeviceStatusV2>();
        // The Contains check stops a repeated tick from adding the same status twice; removing a
        // status that is not in the list does nothing.
        if (isVisible && !tempStatusList.Contains(x)) tempStatusList.Add(x);
        else tempStatusList.Remove(x);
        _deviceStatusFilterCopy = tempStatusList.Count > 0 ? tempStatusList : null;
    }
    /// <summary>
    /// A null list means that no box is ticked, so every status reads as unchecked.
    /// </summary>
    private bool StatusFilterCheck(DeviceStatusV2 x) =>
        _deviceStatusFilterCopy?.Contains(x) ?? false;


    /// <summary>
    /// Checkbox functions
    /// </summary>
    public void SetSelectedItems(string[] newSelectedKeys)
    {
        // Selects rows from the loaded snapshot by device UUID. Keys that have no loaded row are
        // dropped, and the call does nothing before the first snapshot exists.
        var currentlyLoadedData = GetDataSnapshot();

        if (currentlyLoadedData is null)
            return;

        // Contains on the key array is a linear scan for each row, so the cost grows with the
        // number of rows times the number of keys.
        var selectedModels = currentlyLoadedData
            .Where(x => newSelectedKeys.Contains(x.DeviceListModel.DeviceUUID))
            .ToArray();

        SelectedItems = selectedModels.ToArray();
    }


    /// <summary>
    /// Narrows the rows by each active filter in turn, so the filters combine with AND. For
    /// example, with nameFilter "lobby" and only Online ticked, the only rows left are those whose
    /// name contains "lobby" in any letter case and whose status is Online.
    /// </summary>
    private IQueryable<ModelWrapper> ApplyFilter(IQueryable<ModelWrapper> filter)
    {
        var source = filter;

        if (source is not null && !string.IsNullOrEmpty(nameFilter))
        {
            // Case-insensitive substring match under the current culture; the UUID and IP filters
            // below match the same way.
            source = source.Where(c => c.DeviceListModel.DeviceName.Contains(nameFilter, StringComparison.CurrentCultureIgnoreCase));
        }

        if (source is not null && !string.IsNullOrEmpty(uuidFilter))
        {
            source = source.Where(c => c.DeviceListModel.DeviceUUID.Contains(uuidFilter, StringComparison.CurrentCultureIgnoreCase));
        }

        if (source is not null && !string.IsNullOrEmpty(iPFilter))
        {
            source = source.Where(c => c.DeviceListModel.IPAddress.Contains(iPFilter, StringComparison.CurrentCultureIgnoreCase));
        }

        // The lambda captures the list instance that is current at this point, so reassigning the
        // field later does not alter a query already built. Ticks that add to or remove from that
        // same list do change it.
        var statuses = _deviceStatusFilterCopy;
        if (source is not null && statuses is { Count: > 0 })
        {
            source = source.Where(c => statuses.Contains(c.DeviceListModel.DeviceStatus));
        }

        // Falls back to an empty queryable only when the input itself was null, so the grid always
        // receives a non-null Items value.
        return source ?? Enumerable.Empty<ModelWrapper>().AsQueryable();
    }
    /// <summary>
    /// Loads the devices and keeps only those selected items that are still present
    /// </summary>
    protected async override Task<ValueList<ModelWrapper>> GetDataBackgroundAsync(CancellationToken cancellationToken)
    {
        // The device call is made with CancellationToken.None, so it is not stopped by cancelling
        // the token passed to this method.
        var devices = await DeviceService.GetDevicesAsync(CancellationToken.None);

        // Flattens each device into a list model. A null overridden subscription UUID becomes an
        // empty string, a missing SubscriptionSource becomes a new empty object, and a missing
        // status time becomes DateTime.MinValue. Tags are joined with a comma and a space, so
        // ["a","b"] becomes "a, b". A present LastLocatorCode is formatted with the custom pattern
        // ##-###, so 12345 shows as 12-345, and an absent one becomes an empty string.
        ModelWrapper[] models = devices.Select(d => new UpdateHardwareListModel
        {
            DeviceUUID = d.DeviceUUID,
            DeviceName = d.DeviceName,
            SubscriptionUUID = d.OverriddenSubscriptionUUID ?? string.Empty,
            DeviceCode = d.DeviceCode,
            DeviceGroupName = d.DeviceGroupName,
            DeviceScreenShotUUIDsLength = d.DeviceScreenShotUUIDs.Count,
            Resolution = d.Resolution,
            Orientation = d.Resolution,
            AspectRatio = d.Resolution,
            DeviceStatus = d.DeviceStatus,
            DeviceStatusSinceUTC = d.DeviceStatusSinceUTC.HasValue ? d.DeviceStatusSinceUTC.GetValueOrDefault() : DateTime.MinValue,
            AddedUTC = d.AddedUTC,
            UpdatedUTC = d.UpdatedUTC,
            DeviceTags = string.Join(", ", d.DeviceTags),
            DeviceNotes = d.DeviceNotes,
            IPAddress = d.LocalNet.IPAddress,
            DeviceGroupUUID = d.DeviceGroupUUID,
            SubscriptionSource = d.SubscriptionSource ?? new SubscriptionSourceObjectDTOV2(),
            ExecutablePath = d.ExecutablePath,
            ParamConfigFilename = d.ParamConfigFilename,
            ProductVersion = d.ProductVersion,
            IsUnsupportedVersion = d.IsUnsupportedVersion,
            IsUpdateAvailable = d.IsUpdateAvailable,
            LastLocatorCode = d.LastLocatorCode?.ToString("##-###") ?? string.Empty,
            DesignCollectionUUID = d.DesignCollectionUUID,
            TimeZone = d.TimeZone,
        })
        .Select(d => new ModelWrapper(d))
        .ToArray();

        // Selection survives a reload by UUID. If B and C were selected and the new fetch returns
        // A and B, SelectedItems becomes just the new B row, and C drops out.
        var map = SelectedItems.Select(x => x.DeviceListModel.DeviceUUID).ToHashSet();

        SelectedItems = models.Where(x => map.Contains(x.DeviceListModel.DeviceUUID)).ToArray();

        return models;
    }

    /// <summary>
    /// Before data arrives, the base fetcher holds an empty list as its value, and it refetches
    /// automatically when either of the two listed sources raises its event.
    /// </summary>
    protected override async Task<DataFetcherOptions> SetDataFetcherOptionsAsync(DataFetcherOptions options)
    {
        options.DefaultValue = new ValueList<ModelWrapper>();

        options.AutomaticRefreshEvents = new DataFetcherRefreshEvent[]
        {
            CreateRefreshEvent(CEGlobalState), CreateRefreshEvent(DeviceService)
        };

        return await base.SetDataFetcherOptionsAsync(options);
    }
    /// <summary>
    /// Replaces the selection with what the grid reports and recomputes the header checkbox: 3 of 3
    /// loaded rows selected gives true, and 2 of 3 gives false. The count is compared with the
    /// whole snapshot, not with the filtered rows, so selecting every visible row under a filter
    /// leaves SelectAll false while hidden rows exist.
    /// </summary>
    private void HandleSelectedItemsChanged(IEnumerable<ModelWrapper> newSelectedItems)
    {
        SelectedItems = newSelectedItems.ToList();
        var data = GetDataSnapshot();
        // With no snapshot, data?.Count is null and the comparison is false.
        SelectAll = SelectedItems.Count() == data?.Count ? true : false;
    }
    /// <summary>
    /// Ticking the header selects the whole snapshot, including rows hidden by the current filters;
    /// unticking it, or a null value, clears the selection.
    /// </summary>
    private void HandleSelectAllChanged(bool? selectAll)
    {
        SelectAll = selectAll;
        if (selectAll == true)
        {
            SelectedItems = GetDataSnapshot();
        }
        else
        {
            SelectedItems = Array.Empty<ModelWrapper>();
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FluentToolbar>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)BuildToolbar);
        builder.CloseComponent();

        // The page size follows the global setting on every render, so a change there takes effect
        // on the next render.
        pagination.ItemsPerPage = CEGlobalState.ItemsPerPage;

        // A null snapshot means that no data is loaded yet. Only the toolbar and a progress bar
        // are rendered, and the grid and paginator are skipped.
        var items = GetDataSnapshot()?.AsQueryable();
        if (items is null)
        {
            builder.OpenComponent<FluentProgress>(237);
            builder.CloseComponent();
            return;
        }

        // Read once per render and passed down, so the header's filtered flag and the three
        // checkboxes show the same state.
        var isCheckedOnline = StatusFilterCheck(DeviceStatusV2.Online);
        var isCheckedOffline = StatusFilterCheck(DeviceStatusV2.Offline);
        var isCheckedSM = StatusFilterCheck(DeviceStatusV2.ScheduledMaintenance);

        // Sequence numbers are fixed literals at each call site so that Blazor's diffing can match
        // frames across renders. The toolbar uses 2 to 10, the columns 22 to 232, and this block
        // 11 to 21, 233 and 235 to 237, so the ranges never overlap.
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "widegrid");
        builder.AddAttribute(13, "style", "overflow-x: scroll;");
        builder.OpenComponent<FluentDataGrid<ModelWrapper>>(14);
        // Rows are keyed by device UUID, so the rebuilt wrappers after a reload are matched to the
        // rows already shown.
        builder.AddComponentParameter(15, "ItemKey", (Func<ModelWrapper, object>)(i => i.DeviceListModel.DeviceUUID));
        // The grid shows its loading state while either the data fetch or the column layout load
        // is in progress.
        builder.AddComponentParameter(16, "Loading", IsLoading || columnLayoutManager.IsLoading);
        // Filters are applied to the latest snapshot on every render; the grid then sorts and
        // pages the filtered query.
        builder.AddComponentParameter(17, "Items", ApplyFilter(items));
        builder.AddComponentParameter(18, "Pagination", pagination);
        builder.AddComponentParameter(19, "Style", "min-width: 1200px; min-height: 150px;");
        builder.AddComponentParameter(20, "ResizableColumns", true);
        // The status flags read above are captured in this fragment, so the columns are built with
        // the same values.
        builder.AddAttribute(21, "ChildContent", (RenderFragment)(columns => BuildColumns(columns, isCheckedOnline, isCheckedOffline, isCheckedSM)));
        builder.AddComponentReferenceCapture(233, value => dataGrid = (FluentDataGrid<ModelWrapper>)value);
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenComponent<FluentPaginator>(235);
        builder.AddComponentParameter(236, "State", pagination);
        builder.CloseComponent();
    }

    private void BuildToolbar(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FluentSecureAnchor>(2);
        builder.AddComponentParameter(3, "Policy", "Maintenance and Troubleshooting");
        // The link is rebuilt from the UUIDs selected at render time, so it changes whenever the
        // selection does.
        builder.AddComponentParameter(4, "Href", EliteNavigationService.GetUpdateHardwareJobPage(SelectedItems.Select(s => s.DeviceListModel.DeviceUUID).ToArray()));
        builder.AddComponentParameter(5, "IconStart", (Icon)new Icons.Regular.Size16.Edit());
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(content => content.AddContent(7, "Update")));
        builder.CloseComponent();

        builder.OpenComponent<FluentColumnLayoutSettingButton>(9);
        builder.AddComponentParameter(10, "ColumnLayoutManager", columnLayoutManager);
        builder.CloseComponent();
    }

    private void BuildColumns(RenderTreeBuilder builder, bool isCheckedOnline, bool isCheckedOffline, bool isCheckedSM)
    {
        // The selection column always comes first and is emitted even while the layout is still
        // loading.
        builder.OpenComponent<SelectColumn<ModelWrapper>>(22);
        builder.AddComponentParameter(23, "SelectedItems", SelectedItems);
        builder.AddComponentParameter(24, "SelectedItemsChanged", EventCallback.Factory.Create<IEnumerable<ModelWrapper>>(this, HandleSelectedItemsChanged));
        builder.AddComponentParameter(25, "SelectAll", SelectAll);
        builder.AddComponentParameter(26, "SelectAllChanged", EventCallback.Factory.Create<bool?>(this, HandleSelectAllChanged));
        builder.AddComponentParameter(27, "SelectMode", DataGridSelectMode.Multiple);
        builder.CloseComponent();

        // Columns appear in the manager's order. Hidden ones are skipped, and while the manager is
        // loading, none are emitted.
        foreach (ColumnDTO column in columnLayoutManager.GetColumns())
        {
            if (columnLayoutManager.IsLoading || !column.Visible)
                continue;

            // Each known column name maps to one grid column. AddColumn uses the given sequence n
            // for the component and n+1 for its parameter block, so each case keeps its own number
            // range.
            switch (column.ColumnName)
            {
                case "DeviceUUID":
                    // Sortable by UUID; its header options hold a search box bound to uuidFilter,
                    // and the header is marked filtered while that text is not blank.
                    AddColumn<TemplateColumn<ModelWrapper>>(builder, 28, new()
                    {
                        ["SortBy"] = SortMaker(x => x.DeviceListModel.DeviceUUID),
                        ["Filtered"] = !string.IsNullOrWhiteSpace(uuidFilter),
                        ["Sortable"] = true,
                        ["Tooltip"] = true,
                        ["Title"] = "UUID",
                        ["ChildContent"] = (RenderFragment<ModelWrapper>)DeviceUUIDCell,
                        ["ColumnOptions"] = SearchBox("UUID...", uuidFilter, HandleUUIDFilter, value => uuidFilter = value, () => uuidFilter),
                    });
                    break;
                case "DeviceName":
                    // Works like the UUID column but with nameFilter, and its cells also show the
                    // update hint from DeviceNameCell.
                    AddColumn<TemplateColumn<ModelWrapper>>(builder, 53, new()
                    {
                        ["SortBy"] = SortMaker(x => x.DeviceListModel.DeviceName),
                        ["Filtered"] = !string.IsNullOrWhiteSpace(nameFilter),
                        ["Sortable"] = true,
                        ["Tooltip"] = true,
                        ["Title"] = "Name",
                        ["ChildContent"] = (RenderFragment<ModelWrapper>)DeviceNameCell,
                        ["ColumnOptions"] = SearchBox("Device name...", nameFilter, HandleNameFilter, value => nameFilter = value, () => nameFilter),
                    });
                    break;
                case "SubscriptionUUID":
                    // Gets both the subscription source object and the subscription UUID string,
                    // which is empty when none was overridden.
                    AddColumn<PropertyColumnDeviceSubscription<ModelWrapper>>(builder, 88, new()
                    {
                        ["Sortable"] = true,
                        ["Title"] = "Subscription",
                        ["SubscriptionSource"] = (Expression<Func<ModelWrapper, SubscriptionSourceObjectDTOV2>>)(c => c.DeviceListModel.SubscriptionSource),
                        ["Property"] = (Expression<Func<ModelWrapper, string>>)(c => c.DeviceListModel.SubscriptionUUID),
                    });
                    break;
                case "DeviceCode":
                    AddColumn<PropertyColumn<ModelWrapper, string>>(builder, 93, new()
                    {
                        ["Property"] = (Expression<Func<ModelWrapper, string>>)(c => c.DeviceListModel.DeviceCode),
                        ["Sortable"] = true,
                        ["Tooltip"] = true,
                        ["Title"] = "Code",
                    });
                    break;
                case "Resolution":
                    // The Resolution, AspectRatio and Orientation columns all read the same
                    // Resolution object; the column component type decides which aspect of it is
                    // shown.
                    AddColumn<PropertyColumnResolutionWidthHeight<ModelWrapper>>(builder, 98, new()
                    {
                        ["Property"] = (Expression<Func<ModelWrapper, ResolutionDTOV2>>)(c => c.DeviceListModel.Resolution),
                        ["Sortable"] = true,
                        ["Tooltip"] = true,
                        ["Title"] = "Resolution",
                    });
                    break;
                case "AspectRatio":
                    AddColumn<PropertyColumnResolutionAspectRatio<ModelWrapper>>(builder, 103, new()
                    {
                        ["Property"] = (Expression<Func<ModelWrapper, ResolutionDTOV2>>)(c => c.DeviceListModel.Resolution),
                        ["Sortable"] = true,
                        ["Tooltip"] = true,
                        ["Title"] = "AspectRatio",
                    });
                    break;
                case "Orientation":
                    AddColumn<PropertyColumnResolutionOrientation<ModelWrapper>>(builder, 108, new()
                    {
                        ["Property"] = (Expression<Func<ModelWrapper, ResolutionDTOV2>>)(c => c.DeviceListModel.Resolution),
                        ["Sortable"] = true,
                        ["Tooltip"] = true,
                        ["Title"] = "Orientation",
                    });
                    break;
                case "DeviceGroupName":
                    AddColumn<TemplateColumn<ModelWrapper>>(builder, 113, new()
                    {
                        ["SortBy"] = SortMaker(x => x.DeviceListModel.DeviceGroupName),
                        ["Sortable"] = true,
                        ["Tooltip"] = true,
                        ["Title"] = "Group",
                        ["ChildContent"] = (RenderFragment<ModelWrapper>)DeviceGroupCell,
                    });
                    break;
                case "DeviceStatus":
                    // The default sort column, starting in descending order. Its header is marked
                    // filtered when any status box is ticked, and its options hold the three
                    // status checkboxes.
                    AddColumn<TemplateColumn<ModelWrapper>>(builder, 125, new()
                    {
                        ["SortBy"] = SortMaker(x => x.DeviceListModel.DeviceStatus),
                        ["IsDefaultSortColumn"] = true,
                        ["Filtered"] = isCheckedOnline | isCheckedOffline | isCheckedSM,
                        ["InitialSortDirection"] = SortDirection.Descending,
                        ["Sortable"] = true,
                        ["Tooltip"] = true,
                        ["Title"] = "Status",
                        ["ChildContent"] = (RenderFragment<ModelWrapper>)DeviceStatusCell,
                        ["ColumnOptions"] = StatusFilterOptions(isCheckedOnline, isCheckedOffline, isCheckedSM),
                    });
                    break;
                case "TimeZone":
                    // Sorted by the base UTC offset in seconds, not by the display name shown in
                    // the cell.
                    AddColumn<TemplateColumn<ModelWrapper>>(builder, 155, new()
                    {
                        ["SortBy"] = SortMaker(x => x.DeviceListModel.TimeZone.BaseUtcOffsetSeconds),
                        ["InitialSortDirection"] = SortDirection.Descending,
                        ["Sortable"] = true,
                        ["Tooltip"] = true,
                        ["Title"] = "Time Zone",
                        ["ChildContent"] = (RenderFragment<ModelWrapper>)TimeZoneCell,
                    });
                    break;
                case "DeviceStatusSinceUTC":
                    // A missing status time arrives here as DateTime.MinValue from
                    // GetDataBackgroundAsync.
                    AddColumn<PropertyColumnDateTimeUTC<ModelWrapper>>(builder, 165, new()
                    {
                        ["Sortable"] = true,
                        ["Tooltip"] = true,
                        ["Title"] = "Status Since",
                        ["Property"] = (Expression<Func<ModelWrapper, DateTime?>>)(c => c.DeviceListModel.DeviceStatusSinceUTC),
                    });
                    break;
                case "AddedUTC":
                    AddColumn<PropertyColumnDateTimeUTC<ModelWrapper>>(builder, 170, new()
                    {
                        ["Sortable"] = true,
                        ["Tooltip"] = true,
                        ["Title"] = "Added",
                        ["Property"] = (Expression<Func<ModelWrapper, DateTime?>>)(c => c.DeviceListModel.AddedUTC),
                    });
                    break;
                case "UpdatedUTC":
                    AddColumn<PropertyColumnDateTimeUTC<ModelWrapper>>(builder, 175, new()
                    {
                        ["Sortable"] = true,
                        ["Tooltip"] = true,
                        ["Title"] = "Updated",
                        ["Property"] = (Expression<Func<ModelWrapper, DateTime?>>)(c => c.DeviceListModel.UpdatedUTC),
                    });
                    break;
                case "DeviceTags":
                    // Tags and notes are not sortable or filterable; tags hold the comma-joined
                    // string built during mapping.
                    AddColumn<PropertyColumn<ModelWrapper, string>>(builder, 180, new()
                    {
                        ["Property"] = (Expression<Func<ModelWrapper, string>>)(c => c.DeviceListModel.DeviceTags),
                        ["Tooltip"] = true,
                        ["Title"] = "Tags",
                    });
                    break;
                case "DeviceNotes":
                    AddColumn<PropertyColumn<ModelWrapper, string>>(builder, 184, new()
                    {
                        ["Property"] = (Expression<Func<ModelWrapper, string>>)(c => c.DeviceListModel.DeviceNotes),
                        ["Tooltip"] = true,
                        ["Title"] = "Notes",
                    });
                    break;
                case "IPAddress":
                    // Filterable through a search box bound to iPFilter; it also passes a Policy
                    // name to the IP column component.
                    AddColumn<PropertyColumnIPAddress<ModelWrapper>>(builder, 188, new()
                    {
                        ["Policy"] = "Read access for ENET screens",
                        ["Property"] = (Expression<Func<ModelWrapper, string>>)(x => x.DeviceListModel.IPAddress),
                        ["Filtered"] = !string.IsNullOrWhiteSpace(iPFilter),
                        ["Sortable"] = true,
                        ["Tooltip"] = true,
                        ["Title"] = "Device IP",
                        ["ColumnOptions"] = SearchBox("IP Address...", iPFilter, HandleiPFilter, value => iPFilter = value, () => iPFilter),
                    });
                    break;
                case "ExecutablePath":
                    AddColumn<PropertyColumn<ModelWrapper, string>>(builder, 207, new()
                    {
                        ["Property"] = (Expression<Func<ModelWrapper, string>>)(x => x.DeviceListModel.ExecutablePath),
                        ["Sortable"] = true,
                        ["Tooltip"] = true,
                        ["Title"] = "Remote Path",
                    });
                    break;
                case "ParamConfigFilename":
                    AddColumn<PropertyColumn<ModelWrapper, string>>(builder, 212, new()
                    {
                        ["Property"] = (Expression<Func<ModelWrapper, string>>)(x => x.DeviceListModel.ParamConfigFilename),
                        ["Sortable"] = true,
                        ["Tooltip"] = true,
                        ["Title"] = "Remote Config File",
                    });
                    break;
                case "ProductVersion":
                    AddColumn<PropertyColumn<ModelWrapper, string>>(builder, 217, new()
                    {
                        ["Property"] = (Expression<Func<ModelWrapper, string>>)(x => x.DeviceListModel.ProductVersion),
                        ["Sortable"] = true,
                        ["Tooltip"] = true,
                        ["Title"] = "Remote Product Version",
                    });
                    break;
                case "LastLocatorCode":
                    AddColumn<PropertyColumn<ModelWrapper, string>>(builder, 222, new()
                    {
                        ["Property"] = (Expression<Func<ModelWrapper, string>>)(c => c.DeviceListModel.LastLocatorCode),
                        ["Sortable"] = true,
                        ["Tooltip"] = true,
                        ["Title"] = "Last Locator Code",
                    });
                    break;
                default:
                    // An unknown column name still gets a placeholder column, titled for example
                    // "Foo is N/A" with N/A in every cell, so a layout that names a column this
                    // switch lacks still shows it.
                    AddColumn<TemplateColumn<ModelWrapper>>(builder, 227, new()
                    {
                        ["IsDefaultSortColumn"] = true,
                        ["Tooltip"] = true,
                        ["Title"] = column.ColumnName + " is N/A",
                        ["ChildContent"] = (RenderFragment<ModelWrapper>)NotAvailableCell,
                    });
                    break;
            }
        }
    }

    /// <summary>
    /// Opens the column, spreads the dictionary as attributes at sequence+1 and closes it. Blazor
    /// matches the dictionary keys against parameter names of TColumn.
    /// </summary>
    private static void AddColumn<TColumn>(RenderTreeBuilder builder, int sequence, Dictionary<string, object> parameters) where TColumn : IComponent
    {
        builder.OpenComponent<TColumn>(sequence);
        builder.AddMultipleAttributes(sequence + 1, parameters);
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds a header search box that writes the same filter field on two paths: oninput on each
    /// keystroke through onInput, and ValueChanged through setValue. valueExpression points the
    /// binding at that field.
    /// </summary>
    private RenderFragment SearchBox(string placeholder, string value, Action<ChangeEventArgs> onInput, Action<string> setValue, Expression<Func<string>> valueExpression) => builder =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "search-box");
        builder.OpenComponent<FluentSearch>(2);
        builder.AddComponentParameter(3, "Autofocus", true);
        builder.AddComponentParameter(4, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, onInput));
        builder.AddComponentParameter(5, "Placeholder", placeholder);
        builder.AddComponentParameter(6, "Style", "width: 100%;");
        builder.AddComponentParameter(7, "Label", "Filter");
        builder.AddComponentParameter(8, "Value", value);
        builder.AddComponentParameter(9, "ValueChanged", EventCallback.Factory.Create<string>(this, newValue =>
        {
            setValue(newValue);
        }));
        builder.AddComponentParameter(10, "ValueExpression", valueExpression);
        builder.CloseComponent();
        builder.CloseElement();
    };

    /// <summary>
    /// The checkboxes show the flags read at render time, and each change goes straight to
    /// OnStatusFilterChanged for its status.
    /// </summary>
    private RenderFragment StatusFilterOptions(bool isCheckedOnline, bool isCheckedOffline, bool isCheckedSM) => builder =>
    {
        builder.OpenElement(0, "div");
        AddStatusCheckbox(builder, 1, "Online", isCheckedOnline, DeviceStatusV2.Online);
        builder.AddMarkupContent(2, "<br>");
        AddStatusCheckbox(builder, 3, "Offline", isCheckedOffline, DeviceStatusV2.Offline);
        builder.AddMarkupContent(4, "<br>");
        AddStatusCheckbox(builder, 5, "Scheduled Maintenance", isCheckedSM, DeviceStatusV2.ScheduledMaintenance);
        builder.CloseElement();
    };

    private void AddStatusCheckbox(RenderTreeBuilder builder, int sequence, string label, bool isChecked, DeviceStatusV2 status)
    {
        // The region gives each checkbox its own sequence space, so the inner numbers 0 to 4 do
        // not clash across the three calls that pass 1, 3 and 5.
        builder.OpenRegion(sequence);
        builder.OpenComponent<FluentCheckbox>(0);
        builder.AddComponentParameter(1, "Label", label);
        builder.AddComponentParameter(2, "Value", isChecked);
        builder.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => OnStatusFilterChanged(status, value)));
        // The expression points at the captured local isChecked; the change itself arrives through
        // ValueChanged.
        builder.AddComponentParameter(4, "ValueExpression", (Expression<Func<bool>>)(() => isChecked));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Renders a hypertext-style link to the detail page of one item in an area, identified by its
    /// UUID. The policy name is passed to the anchor and the text becomes its content.
    /// </summary>
    private void AddAreaAnchor(RenderTreeBuilder builder, string policy, string area, string uuid, string text)
    {
        builder.OpenComponent<FluentSecureAnchor>(0);
        builder.AddComponentParameter(1, "Policy", policy);
        builder.AddComponentParameter(2, "Href", EliteNavigationService.GetAreaDetails(area, uuid));
        builder.AddComponentParameter(3, "Appearance", (Appearance?)Appearance.Hypertext);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(content => content.AddContent(5, text)));
        builder.CloseComponent();
    }

    private RenderFragment DeviceUUIDCell(ModelWrapper context) => builder =>
        AddAreaAnchor(builder, "Read access for device screens", "Displays", context.DeviceListModel.DeviceUUID, context.DeviceListModel.DeviceUUID);

    /// <summary>
    /// An unsupported version takes precedence: a device that is both unsupported and has an update
    /// available shows only the red "required" hint.
    /// </summary>
    private RenderFragment DeviceNameCell(ModelWrapper context) => builder =>
    {
        AddAreaAnchor(builder, "Read access for device screens", "Displays", context.DeviceListModel.DeviceUUID, context.DeviceListModel.DeviceName);

        if (context.DeviceListModel.IsUnsupportedVersion)
        {
            AddUpdateHint(builder, "Update is required", Color.Error);
        }
        else if (context.DeviceListModel.IsUpdateAvailable)
        {
            AddUpdateHint(builder, "Update is recommended", Color.Warning);
        }
    };

    /// <summary>
    /// Sequence numbers start at 10 so they stay apart from the anchor's numbers 0 to 5 in the same
    /// fragment.
    /// </summary>
    private static void AddUpdateHint(RenderTreeBuilder builder, string title, Color color)
    {
        builder.OpenElement(10, "span");
        builder.AddAttribute(11, "title", title);
        builder.OpenComponent<FluentIcon<Icons.Regular.Size16.ArrowUpExclamation>>(12);
        builder.AddComponentParameter(13, "Value", new Icons.Regular.Size16.ArrowUpExclamation());
        builder.AddComponentParameter(14, "Color", (Color?)color);
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// Links to the group detail page by group UUID and shows the group name.
    /// </summary>
    private RenderFragment DeviceGroupCell(ModelWrapper context) => builder =>
        AddAreaAnchor(builder, "Read access for device groups screens", "Groups", context.DeviceListModel.DeviceGroupUUID, context.DeviceListModel.DeviceGroupName);

    private static RenderFragment DeviceStatusCell(ModelWrapper context) => builder =>
    {
        builder.OpenComponent<CEDeviceStatusLabel>(0);
        builder.AddComponentParameter(1, "Value", context.DeviceListModel.DeviceStatus);
        builder.CloseComponent();
    };

    /// <summary>
    /// Shows the time zone's display name, while sorting for this column uses the offset instead.
    /// </summary>
    private static RenderFragment TimeZoneCell(ModelWrapper context) => builder =>
    {
        builder.OpenComponent<FluentLabel>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(content => content.AddContent(2, context.DeviceListModel.TimeZone.DisplayName)));
        builder.CloseComponent();
    };

    /// <summary>
    /// A fixed N/A markup cell for the placeholder column.
    /// </summary>
    private static RenderFragment NotAvailableCell(ModelWrapper context) => builder =>
        builder.AddMarkupContent(0, "<text>N/A</text>");
}
