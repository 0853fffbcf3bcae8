/*
 * Shows the device groups as a filterable, sortable, paged grid with a toolbar for create, edit,
 * delete, export and design upload. The base data fetcher calls GetDataBackgroundAsync, which
 * loads the groups and may narrow them by UUID. It wraps each group with a flag for groups added
 * since the first load and keeps the current selection by UUID. On each render, FilteredItems
 * applies the three text filters to the data snapshot, and BuildRenderTree builds the grid from
 * them. SelectedItems and the filter strings are shared by the toolbar, the columns and the
 * actions. The column layout manager must be created before any render, and its saved state loads
 * only after the first render.
 */
using System.Linq.Expressions;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2;
using ZenroRo.Elite.TotalClient.Abstractions.DeviceV2;
using ZenroRo.Elite.TotalClient.Abstractions.GroupsV2;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using ZenroRo.Elite.TotalClient.Abstractions.RemoteServicesV2;
using ZenroRo.FluentUI.Common;
using ZenroRo.Core.Tools.AsyncEvent;
using ZenroRo.Core.Tools.Collections;
using ZenroRo.Elite.TotalClient.Abstractions.SubscriptionsV2;
using ZALNOTOR.UI.Components.Components.Common;
using ZALNOTOR.UI.Components.Components.Common.Property;
using ZALNOTOR.UI.Components.Components.Devices.Dialogs;
using ZALNOTOR.UI.Components.Components.Misc;
using ZALNOTOR.UI.Components.Components.Misc.Dialogs;
using ZALNOTOR.UI.Components.Components.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;
using Microsoft.FluentUI.AspNetCore.Components.Icons.Regular;
using Microsoft.Extensions.Logging;
using ZenroRo.FluentUI.Common.DataGrid.ColumnLayouts;
using Microsoft.Extensions.Hosting;
namespace ZALNOTOR.UI.Components.Components.Devices;
/// <summary>
/// Sets interactive server rendering with prerendering turned off, so the first render already runs
/// on the interactive circuit where OnAfterRenderAsync loads the column layout.
/// </summary>
[DeviceGroupsList.InteractiveServerWithoutPrerenderAttribute]
public class DeviceGroupsList : DataFetcherComponent<ValueList<DeviceGroupsList.ModelWrapper>>
{
    /// <summary>
    /// A new wrapper is built for every group on every fetch, so the selection is restored by UUID
    /// in GetDataBackgroundAsync rather than by keeping old instances.
    /// </summary>
    public record ModelWrapper(GroupListModel GroupListModel)
    {
        /// <summary>
        /// True when the group's UUID was not in the set captured on the first fetch; it drives the
        /// "new" icon in the Name column.
        /// </summary>
        public bool IsNew { get; init; }
    }
    /// <summary>
    /// Applied to this component through the attribute above; it returns a fresh server render mode
    /// with prerender set to false.
    /// </summary>
    private sealed class InteractiveServerWithoutPrerenderAttribute : RenderModeAttribute
    {
        public override IComponentRenderMode Mode => new InteractiveServerRenderMode(prerender: false);
    }
    /// <summary>
    /// Passed as the Policy of the Create, Edit and Delete toolbar buttons.
    /// </summary>
    private const string WriteAccessPolicy = "Write access on device groups screens";
    /// <summary>
    /// Passed as the Policy of the Upload Design button only; the Export button gets no policy.
    /// </summary>
    private const string PublishDesignsPolicy = "Publish designs to devices";
    /// <summary>
    /// Stays unassigned until OnInitializedAsync, so render code and Dispose depend on
    /// initialization having run first.
    /// </summary>
    private IColumnLayoutManager columnLayoutManager = default!;
    [Parameter]
    public string[]? DeviceGroupUUIDFilter { get; set; }
    readonly IReadOnlyList<ModelWrapper> DeviceGroups = [];
    /// <summary>
    /// Holds the current grid selection; the select column replaces it, each fetch rebuilds it, and
    /// the toolbar buttons and actions read it.
    /// </summary>
    IEnumerable<ModelWrapper> SelectedItems = [];

    /// <summary>
    /// Shared by the grid and the paginator; its ItemsPerPage is overwritten from global state on
    /// every render.
    /// </summary>
    readonly PaginationState pagination = new()
    {
    };
    /// <summary>
    /// Null until the first fetch and never reset afterwards. Example: the first fetch returns A
    /// and B, and a later fetch returns A, B and C, so only C gets IsNew. When
    /// DeviceGroupUUIDFilter is set, the set is built from the filtered response.
    /// </summary>
    private HashSet<string>? previouslyExistingUUIDs;
    /// <summary>
    /// An empty filter matches every row, because string.Contains with an empty string returns
    /// true.
    /// </summary>
    private string nameFilter = string.Empty;
    private string codeFilter = string.Empty;
    private string notesFilter = string.Empty;
    /// <summary>
    /// Built once and reused on every render as the SortBy of the matching columns, each one
    /// ascending on a single model property.
    /// </summary>
    readonly GridSort<ModelWrapper> sortByUUID = GridSort<ModelWrapper>.ByAscending(x => x.GroupListModel.DeviceGroupUUID);
    readonly GridSort<ModelWrapper> sortByName = GridSort<ModelWrapper>.ByAscending(x => x.GroupListModel.DeviceGroupName);
    readonly GridSort<ModelWrapper> sortByCode = GridSort<ModelWrapper>.ByAscending(x => x.GroupListModel.DeviceGroupCode);
    readonly GridSort<ModelWrapper> sortByColor = GridSort<ModelWrapper>.ByAscending(x => x.GroupListModel.DeviceGroupColor);
    readonly GridSort<ModelWrapper> sortBySubscription = GridSort<ModelWrapper>.ByAscending(x => x.GroupListModel.SubscriptionUUID);
    readonly GridSort<ModelWrapper> sortByUpdatedDate = GridSort<ModelWrapper>.ByAscending(x => x.GroupListModel.UpdatedUTC);
    readonly GridSort<ModelWrapper> sortByIsDefault = GridSort<ModelWrapper>.ByAscending(x => x.GroupListModel.DeviceGroupIsDefault);
    [Inject]
    private IDeviceGroupServiceV2 DeviceGroupService { get; set; } = default!;
    [Inject]
    private CEGlobalState CEGlobalState { get; set; } = default!;
    [Inject]
    private IEliteNavigationService NavigationService { get; set; } = default!;

    [Inject]
    private IDialogService DialogService { get; set; } = default!;
    [Inject]
    private IDesignCollectionServiceV2 DesignCollectionService { get; set; } = default!;
    [Inject]
    private IRemoteServiceV2 RemoteService { get; set; } = default!;
    [Inject]
    private IDeviceServiceV2 deviceService { get; set; } = default!;

    [Inject]
    private IColumnLayoutManagerFactory ColumnLayoutManagerFactory { get; set; } = default!;
    [Inject]
    private IDeviceGroupDialogFactory DeviceGroupDialogFactory { get; set; } = default!;

    [Inject]
    private IDesignPickerDialogFactory DesignPickerDialogFactory { get; set; } = default!;
    [Inject]
    private ILogger<DeviceGroupsList> Logger { get; set; } = default!;
    [Inject]
    private NavigationManager NavigationManager { get; set; } = default!;
    [Parameter]
    public string? ColumnLayoutKey { get; set; } = nameof(DeviceGroupsList);
    [Parameter]
    public Func<ColumnDTO, ColumnDTO>? ColumnLayoutTransformation { get; set; } = x => x;
    /// <summary>
    /// Assigned by the reference capture in BuildRenderTree, so it is null until the first render
    /// has run.
    /// </summary>
    DownloadHidden? _downloadhiddencontrol { get; set; } = default!;
    /// <summary>
    /// Rebuilt on every read from the base data snapshot. A row must match all three filters as a
    /// case-insensitive substring under the current culture; for example, name "lab" and code "x"
    /// keep "Lab North" only if its code also contains an x. AsQueryable lets the grid sort and
    /// page the in-memory result.
    /// </summary>
    private IQueryable<ModelWrapper> FilteredItems =>
        GetDataSnapshot()
            .Where(x => x.GroupListModel.DeviceGroupName.Contains(nameFilter, StringComparison.CurrentCultureIgnoreCase)
                        && x.GroupListModel.DeviceGroupNotes.Contains(notesFilter, StringComparison.CurrentCultureIgnoreCase)
                        && x.GroupListModel.DeviceGroupCode.Contains(codeFilter, StringComparison.CurrentCultureIgnoreCase))
            .AsQueryable();

    /// <summary>
    /// The layout manager is created and subscribed before base initialization, so it exists when
    /// BuildGridColumns and BuildToolbar first read it.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        columnLayoutManager = ColumnLayoutManagerFactory.Create<GroupListModel>(ColumnLayoutKey, ColumnLayoutTransformation);
        columnLayoutManager.SomethingChanged += ColumnLayoutManager_SomethingChanged;
        await base.OnInitializedAsync();
    }

    /// <summary>
    /// Layout changes are raised as events; InvokeAsync runs StateHasChanged on the component's
    /// dispatcher so the grid re-renders with the new columns.
    /// </summary>
    private Task ColumnLayoutManager_SomethingChanged(object? sender, EventArgs eventArgs)
    {
        return InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Unsubscribes on dispose so the layout manager no longer calls StateHasChanged on a disposed
    /// component.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            columnLayoutManager.SomethingChanged -= ColumnLayoutManager_SomethingChanged;
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// The saved layout loads after the first render with the component's lifetime token. While it
    /// loads, BuildGridColumns skips every data column, so the extra StateHasChanged brings them
    /// into view once loading ends.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            await columnLayoutManager.LoadStateAsync(LifetimeCancellationToken);
            await InvokeAsync(StateHasChanged);
        }
        await base.OnAfterRenderAsync(firstRender);
    }

    /// <summary>
    /// Sends the selected wrappers to the hidden download component as a JSON download named
    /// "Device Groups". The button stays disabled while nothing is selected.
    /// </summary>
    public async Task ButtonExportClick(MouseEventArgs mouseEventArgs)
    {
        await _downloadhiddencontrol!.DownloadObjectAsJson(SelectedItems, "Device Groups");
    }

    /// <summary>
    /// Asks for confirmation in a modal dialog. Unless it is cancelled, every selected UUID is
    /// removed in one service call and then a manual refresh reloads the list. The toolbar disables
    /// Delete when the selection is empty or includes a default group.
    /// </summary>
    private async Task DeleteDeviceGroups()
    {
        var parameters = new DialogParameters
        {
            Title = "Confirmation",
            PrimaryAction = "OK",
            SecondaryAction = "Cancel",
            TrapFocus = true,
            Modal = true,
            PreventScroll = true
        };

        var dialog = await DialogService.ShowDialogAsync<ConfirmDialog>(new ConfirmModel("Are you sure you want to delete this group?"), parameters);

        if (!(await dialog.Result).Cancelled)
        {
            await DeviceGroupService.RemoveDeviceGroupsAsync(SelectedItems.Select(x => x.GroupListModel.DeviceGroupUUID).ToArray(), LifetimeCancellationToken);
            ManualRefreshDataAsync();
        }
    }

    /// <summary>
    /// Only opens the add dialog; no manual refresh follows, unlike the delete path.
    /// </summary>
    private async Task CreateDeviceGroup(EventArgs e)
    {
        await DeviceGroupDialogFactory.OpenAddDialogAsync(LifetimeCancellationToken);
    }

    /// <summary>
    /// Opens the edit dialog for one group; the toolbar passes the UUID of the first selected row.
    /// </summary>
    private async Task EditDeviceGroup(string deviceGroupUUID)
    {
        await DeviceGroupDialogFactory.OpenEditDialogAsync(deviceGroupUUID, LifetimeCancellationToken);
    }

    /// <summary>
    /// Runs on every keystroke in the name search box and ignores non-string values; the new filter
    /// takes effect on the next render, since FilteredItems is computed when it is read.
    /// </summary>
    private void HandleDeviceGroupNameFilter(ChangeEventArgs args)
    {
        if (args.Value is string v)
            nameFilter = v;
    }

    /// <summary>
    /// Same as the name handler, for the code filter.
    /// </summary>
    private void HandleDeviceGroupCodeFilter(ChangeEventArgs args)
    {
        if (args.Value is string x)
            codeFilter = x;
    }
    /// <summary>
    /// Same as the name handler, for the notes filter.
    /// </summary>
    private void HandleDeviceGroupNotesFilter(ChangeEventArgs args)
    {
        if (args.Value is string v)
            notesFilter = v;
    }

    /// <summary>
    /// Runs right after ValueChanged assigns the name filter. It turns null or whitespace into an
    /// empty string, so "   " matches every row again instead of needing spaces in the name. This
    /// also keeps Contains from getting a null argument.
    /// </summary>
    private void HandleNameClear()
    {
        if (string.IsNullOrWhiteSpace(nameFilter))
        {
            nameFilter = string.Empty;
        }
    }

    /// <summary>
    /// Same normalization as HandleNameClear, for the code filter.
    /// </summary>
    private void HandleCodeClear()
    {
        if (string.IsNullOrWhiteSpace(codeFilter))
        {
            codeFilter = string.Empty;
        }
    }

    /// <summary>
    /// Same normalization as HandleNameClear, for the notes filter.
    /// </summary>
    private void HandleNotesClear()
    {
        if (string.IsNullOrWhiteSpace(notesFilter))
        {
            notesFilter = string.Empty;
        }
    }

    /// <summary>
    /// The empty default gives the grid an empty list before the first fetch ends. Refreshes are
    /// tied to events from the device group service and from the global state.
    /// </summary>
    protected override Task<DataFetcherOptions> SetDataFetcherOptionsAsync(DataFetcherOptions options)
    {
        options.DefaultValue = [];
        options.AutomaticRefreshEvents =
        [
            this.CreateRefreshEvent(DeviceGroupService),
            this.CreateRefreshEvent(CEGlobalState)
        ];
        return base.SetDataFetcherOptionsAsync(options);
    }

    /// <summary>
    /// Saves the selected UUIDs before fetching, because SelectedItems is replaced at the end.
    /// Example: if A and C are selected and the new response holds A and B, the selection becomes
    /// just the new A wrapper.
    /// </summary>
    protected override async Task<ValueList<ModelWrapper>> GetDataBackgroundAsync(CancellationToken cancellationToken)
    {
        var map = SelectedItems.Select(x => x.GroupListModel.DeviceGroupUUID).ToHashSet();

        var response = await DeviceGroupService.GetDeviceGroupsAsync(cancellationToken);

        if (DeviceGroupUUIDFilter != null)
        {
            // Uses a linear Contains on the filter array for each group in the response.
            response = response.Where(x => DeviceGroupUUIDFilter.Contains(x.DeviceGroupUUID)).ToArray();
        }

        // Filled only on the first fetch, because ??= leaves an existing set untouched.
        previouslyExistingUUIDs ??= [.. response.Select(x => x.DeviceGroupUUID)];

        // Copies each response item into a GroupListModel field by field, then wraps it with its
        // IsNew flag.
        var list = response
            .Select(d => new GroupListModel
            {
                DeviceGroupUUID = d.DeviceGroupUUID,
                DeviceGroupName = d.DeviceGroupName,
                DeviceGroupCode = d.DeviceGroupCode,
                DeviceGroupNotes = d.DeviceGroupNotes,
                DeviceGroupColor = d.DeviceGroupColor,
                AddedUTC = d.AddedUTC,
                UpdatedUTC = d.UpdatedUTC,
                DeviceGroupIsDefault = d.DeviceGroupIsDefault,
                Devices = d.Devices,
                SubscriptionUUID = d.SubscriptionUUID,
                SubscriptionSource = d.SubscriptionSource
            })
            .Select(x => new ModelWrapper(x) { IsNew = !previouslyExistingUUIDs.Contains(x.DeviceGroupUUID) })
            .ToList()
            ;

        // Rebuilds the selection from the new wrappers so that the toolbar states and actions act
        // on current data.
        SelectedItems = list.Where(x => map.Contains(x.GroupListModel.DeviceGroupUUID)).ToList();

        return list;
    }

    /// <summary>
    /// Loads every device and keeps those whose own group UUID is among the selected groups. It
    /// then opens the design picker; only a confirmed result with a design collection UUID leads
    /// on. That collection is fetched, and the page navigates to the publish job list with its UUID
    /// and the kept device UUIDs. These calls use CancellationToken.None, so disposing the
    /// component does not cancel them.
    /// </summary>
    private async Task UploadToDevice()
    {
        var _data = (await deviceService.GetDevicesAsync(CancellationToken.None)).Where(d => SelectedItems.Select(g => g.GroupListModel.DeviceGroupUUID).Contains(d.DeviceGroupUUID)).ToArray();
        ArgumentNullException.ThrowIfNull(_data);

        var dialogResult = await DesignPickerDialogFactory.OpenDesignPickerDialogAsync(CancellationToken.None);

        if (dialogResult?.Data != null && !dialogResult.Cancelled)
        {
            var designPickerModel = dialogResult.Data;
            if (designPickerModel.DesignCollectionUUID != null)
            {
                var collection = await DesignCollectionService.GetDesignCollectionAsync(designPickerModel.DesignCollectionUUID, CancellationToken.None);
                NavigationManager.NavigateTo(NavigationService.GetDesignPublishJobList(collection.DesignCollectionUUID, _data.Select(x => x.DeviceUUID).ToArray()));
            }
        }
    }

    /// <summary>
    /// The hidden download component is rendered first so that its reference is captured for
    /// Export. Then come the toolbar, the grid fed by FilteredItems, and a paginator that shares
    /// the same pagination state.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DownloadHidden>(0);
        builder.AddComponentReferenceCapture(1, value => _downloadhiddencontrol = (DownloadHidden)value);
        builder.CloseComponent();

        // Set on every render so that a changed page size in global state shows after the next
        // re-render.
        pagination.ItemsPerPage = CEGlobalState.ItemsPerPage;

        builder.OpenComponent<FluentToolbar>(2);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)BuildToolbar);
        builder.CloseComponent();
        builder.AddMarkupContent(4, "\r\n\r\n");

        builder.OpenComponent<FluentDataGrid<ModelWrapper>>(5);
        builder.AddComponentParameter(6, "Loading", IsLoading);
        builder.AddComponentParameter(7, "Items", FilteredItems);
        builder.AddComponentParameter(8, "Pagination", pagination);
        builder.AddAttribute(9, "ChildContent", (RenderFragment)BuildGridColumns);
        builder.CloseComponent();
        builder.AddMarkupContent(10, "\r\n\r\n");

        builder.OpenComponent<FluentPaginator>(11);
        builder.AddComponentParameter(12, "State", pagination);
        builder.CloseComponent();
    }

    /// <summary>
    /// Each button's Disabled state is worked out from SelectedItems at render time, so a change in
    /// selection must cause a re-render to update the toolbar.
    /// </summary>
    private void BuildToolbar(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FluentSecureButton>(0);
        builder.AddComponentParameter(1, "Policy", WriteAccessPolicy);
        builder.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, e => CreateDeviceGroup(e)));
        builder.AddComponentParameter(3, "IconStart", new Size16.AddCircle());
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(content => content.AddContent(0, "Create")));
        builder.CloseComponent();
        builder.AddMarkupContent(5, "\r\n    ");

        builder.OpenComponent<FluentSecureButton>(6);
        builder.AddComponentParameter(7, "Policy", WriteAccessPolicy);
        // First() relies on Edit being enabled only when exactly one row is selected.
        builder.AddComponentParameter(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, e => EditDeviceGroup(SelectedItems.First().GroupListModel.DeviceGroupUUID)));
        builder.AddComponentParameter(9, "IconStart", new Size16.Edit());
        builder.AddComponentParameter(10, "Disabled", !SelectedItems.Any() || SelectedItems.Count() > 1);
        builder.AddAttribute(11, "ChildContent", (RenderFragment)(content => content.AddContent(0, "Edit")));
        builder.CloseComponent();
        builder.AddMarkupContent(12, "\r\n    ");

        builder.OpenComponent<FluentSecureButton>(13);
        builder.AddComponentParameter(14, "Policy", WriteAccessPolicy);
        builder.AddComponentParameter(15, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, DeleteDeviceGroups));
        builder.AddComponentParameter(16, "IconStart", new Size16.Delete());
        // Delete stays disabled while any selected group is a default group.
        builder.AddComponentParameter(17, "Disabled", !SelectedItems.Any() || SelectedItems.Any(s => s.GroupListModel.DeviceGroupIsDefault));
        builder.AddAttribute(18, "ChildContent", (RenderFragment)(content => content.AddContent(0, "Delete")));
        builder.CloseComponent();
        builder.AddMarkupContent(19, "\r\n    ");

        builder.OpenComponent<FluentSecureButton>(20);
        builder.AddComponentParameter(21, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ButtonExportClick));
        builder.AddComponentParameter(22, "Disabled", !SelectedItems.Any());
        builder.AddComponentParameter(23, "IconStart", new Size20.SaveCopy());
        builder.AddAttribute(24, "ChildContent", (RenderFragment)(content => content.AddContent(0, "Export")));
        builder.CloseComponent();
        builder.AddMarkupContent(25, "\r\n    ");

        builder.OpenComponent<FluentSecureButton>(26);
        builder.AddComponentParameter(27, "Policy", PublishDesignsPolicy);
        builder.AddComponentParameter(28, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, UploadToDevice));
        builder.AddComponentParameter(29, "IconStart", new Size16.ArrowUpload());
        builder.AddComponentParameter(30, "Disabled", !SelectedItems.Any());
        builder.AddAttribute(31, "ChildContent", (RenderFragment)(content => content.AddContent(0, "Upload Design")));
        builder.CloseComponent();
        builder.AddMarkupContent(32, "\r\n    ");

        builder.OpenComponent<ButtonsAutomaticRefresh>(33);
        // Hands this component to the automatic refresh buttons as the object they control.
        builder.AddComponentParameter(34, "AutomaticRefreshers", new IAutomaticRefresh[] { this });
        builder.CloseComponent();
        builder.AddMarkupContent(35, "\r\n    ");

        // Lets the user change the column layout; any change comes back through the
        // SomethingChanged handler.
        builder.OpenComponent<FluentColumnLayoutSettingButton>(36);
        builder.AddComponentParameter(37, "ColumnLayoutManager", columnLayoutManager);
        builder.CloseComponent();
    }

    /// <summary>
    /// The multi-select column always comes first. The other columns follow the layout manager's
    /// order, and hidden ones are skipped. Each case uses its own block of sequence numbers, which
    /// keeps them stable when columns are reordered. Column names with no matching case render
    /// nothing.
    /// </summary>
    private void BuildGridColumns(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SelectColumn<ModelWrapper>>(0);
        builder.AddComponentParameter(1, "SelectMode", DataGridSelectMode.Multiple);
        builder.AddComponentParameter(2, "SelectedItems", SelectedItems);
        // Writes the grid's selection back into SelectedItems; an EventCallback created with this
        // component as receiver re-renders it, which refreshes the toolbar's Disabled states.
        builder.AddComponentParameter(3, "SelectedItemsChanged", EventCallback.Factory.Create<IEnumerable<ModelWrapper>>(this, items =>
        {
            SelectedItems = items;
        }));
        builder.CloseComponent();

        foreach (var column in columnLayoutManager.GetColumns())
        {
            if (columnLayoutManager.IsLoading || !column.Visible)
            {
                continue;
            }

            switch (column.ColumnName)
            {
                case "DeviceGroupUUID":
                    builder.OpenComponent<TemplateColumn<ModelWrapper>>(10);
                    builder.AddComponentParameter(11, "SortBy", sortByUUID);
                    builder.AddComponentParameter(12, "Title", "UUID");
                    builder.AddComponentParameter(13, "Tooltip", true);
                    builder.AddComponentParameter(14, "TooltipText", (Func<ModelWrapper, string>)(c => c.GroupListModel.DeviceGroupUUID));
                    builder.AddComponentParameter(15, "ChildContent", (RenderFragment<ModelWrapper>)(context => content =>
                    {
                        content.OpenElement(0, "div");
                        content.AddContent(1, context.GroupListModel.DeviceGroupUUID);
                        content.CloseElement();
                    }));
                    builder.CloseComponent();
                    break;

                case "DeviceGroupName":
                    builder.OpenComponent<TemplateColumn<ModelWrapper>>(20);
                    // Marks the column header as filtered only while the name filter is not blank.
                    builder.AddComponentParameter(21, "Filtered", !string.IsNullOrWhiteSpace(nameFilter));
                    builder.AddComponentParameter(22, "SortBy", sortByName);
                    builder.AddComponentParameter(23, "Tooltip", true);
                    builder.AddComponentParameter(24, "TooltipText", (Func<ModelWrapper, string>)(c => c.GroupListModel.DeviceGroupName));
                    builder.AddComponentParameter(25, "Title", "Name");
                    builder.AddComponentParameter(26, "ChildContent", (RenderFragment<ModelWrapper>)(context => content =>
                    {
                        // Rows flagged IsNew get a warning-colored icon before the link to the
                        // group's details page.
                        if (context.IsNew)
                        {
                            content.OpenComponent<FluentIcon<Size24.New>>(0);
                            content.AddComponentParameter(1, "Value", new Size24.New());
                            content.AddComponentParameter(2, "Color", Color.Warning);
                            content.CloseComponent();
                        }
                        content.OpenElement(3, "a");
                        content.AddAttribute(4, "href", NavigationService.GetAreaDetails("Groups", context.GroupListModel.DeviceGroupUUID));
                        content.AddContent(5, context.GroupListModel.DeviceGroupName);
                        content.CloseElement();
                    }));
                    // The search box updates the filter on each keystroke; on ValueChanged it
                    // assigns the value and then normalizes a blank one to empty.
                    builder.AddComponentParameter(27, "ColumnOptions", SearchBox("Group name...", nameFilter, HandleDeviceGroupNameFilter, value =>
                    {
                        nameFilter = value;
                        HandleNameClear();
                    }, () => nameFilter));
                    builder.CloseComponent();
                    break;

                case "SubscriptionUUID":
                    builder.OpenComponent<PropertyColumnDeviceSubscription<ModelWrapper>>(30);
                    builder.AddComponentParameter(31, "Sortable", true);
                    builder.AddComponentParameter(32, "SortBy", sortBySubscription);
                    builder.AddComponentParameter(33, "Title", "Subscription");
                    // Passes expressions rather than values so that the subscription column can
                    // read both the source and the UUID from each row.
                    builder.AddComponentParameter(34, "SubscriptionSource", (Expression<Func<ModelWrapper, SubscriptionSourceObjectDTOV2>>)(c => c.GroupListModel.SubscriptionSource));
                    builder.AddComponentParameter(35, "Property", (Expression<Func<ModelWrapper, string>>)(c => c.GroupListModel.SubscriptionUUID));
                    builder.CloseComponent();
                    break;

                case "DeviceGroupCode":
                    builder.OpenComponent<TemplateColumn<ModelWrapper>>(40);
                    builder.AddComponentParameter(41, "Filtered", !string.IsNullOrWhiteSpace(codeFilter));
                    builder.AddComponentParameter(42, "Title", "Code");
                    builder.AddComponentParameter(43, "Tooltip", true);
                    builder.AddComponentParameter(44, "Sortable", true);
                    builder.AddComponentParameter(45, "SortBy", sortByCode);
                    builder.AddComponentParameter(46, "TooltipText", (Func<ModelWrapper, string>)(c => c.GroupListModel.DeviceGroupCode));
                    builder.AddComponentParameter(47, "ChildContent", (RenderFragment<ModelWrapper>)(context => content =>
                    {
                        content.AddContent(0, context.GroupListModel.DeviceGroupCode);
                    }));
                    builder.AddComponentParameter(48, "ColumnOptions", SearchBox("Group code...", codeFilter, HandleDeviceGroupCodeFilter, value =>
                    {
                        codeFilter = value;
                        HandleCodeClear();
                    }, () => codeFilter));
                    builder.CloseComponent();
                    break;

                case "DeviceGroupNotes":
                    builder.OpenComponent<TemplateColumn<ModelWrapper>>(50);
                    builder.AddComponentParameter(51, "Filtered", !string.IsNullOrWhiteSpace(notesFilter));
                    builder.AddComponentParameter(52, "Title", "Notes");
                    builder.AddComponentParameter(53, "Tooltip", true);
                    builder.AddComponentParameter(54, "TooltipText", (Func<ModelWrapper, string>)(c => c.GroupListModel.DeviceGroupNotes));
                    builder.AddComponentParameter(55, "ChildContent", (RenderFragment<ModelWrapper>)(context => content =>
                    {
                        content.AddContent(0, context.GroupListModel.DeviceGroupNotes);
                    }));
                    builder.AddComponentParameter(56, "ColumnOptions", SearchBox("Group notes...", notesFilter, HandleDeviceGroupNotesFilter, value =>
                    {
                        notesFilter = value;
                        HandleNotesClear();
                    }, () => notesFilter));
                    builder.CloseComponent();
                    break;

                case "DeviceGroupColor":
                    builder.OpenComponent<TemplateColumn<ModelWrapper>>(60);
                    builder.AddComponentParameter(61, "Title", "Color");
                    builder.AddComponentParameter(62, "Sortable", true);
                    builder.AddComponentParameter(63, "SortBy", sortByColor);
                    // Draws a filled circle in the group's color string and uses the same string
                    // as its title.
                    builder.AddComponentParameter(64, "ChildContent", (RenderFragment<ModelWrapper>)(context => content =>
                    {
                        content.OpenComponent<FluentIcon<Microsoft.FluentUI.AspNetCore.Components.Icons.Filled.Size20.Circle>>(0);
                        content.AddComponentParameter(1, "Value", new Microsoft.FluentUI.AspNetCore.Components.Icons.Filled.Size20.Circle());
                        content.AddComponentParameter(2, "Color", Color.Custom);
                        content.AddComponentParameter(3, "CustomColor", context.GroupListModel.DeviceGroupColor);
                        content.AddComponentParameter(4, "Title", context.GroupListModel.DeviceGroupColor);
                        content.CloseComponent();
                    }));
                    builder.CloseComponent();
                    break;

                case "Devices":
                    builder.OpenComponent<TemplateColumn<ModelWrapper>>(70);
                    builder.AddComponentParameter(71, "Sortable", true);
                    builder.AddComponentParameter(72, "Title", "Number of Devices");
                    // Shows the number of devices in the group's Devices collection.
                    builder.AddComponentParameter(73, "ChildContent", (RenderFragment<ModelWrapper>)(context => content =>
                    {
                        content.AddContent(0, context.GroupListModel.Devices.Count);
                    }));
                    builder.CloseComponent();
                    break;

                case "DeviceGroupIsDefault":
                    builder.OpenComponent<TemplateColumn<ModelWrapper>>(80);
                    // The grid starts sorted ascending on this flag; false comes before true, so
                    // default groups appear last.
                    builder.AddComponentParameter(81, "IsDefaultSortColumn", true);
                    builder.AddComponentParameter(82, "InitialSortDirection", SortDirection.Ascending);
                    builder.AddComponentParameter(83, "Sortable", true);
                    builder.AddComponentParameter(84, "SortBy", sortByIsDefault);
                    builder.AddComponentParameter(85, "Title", "Is Default");
                    builder.AddComponentParameter(86, "ChildContent", (RenderFragment<ModelWrapper>)(context => content =>
                    {
                        // Only default groups get the checkmark; other rows leave this cell empty.
                        if (context.GroupListModel.DeviceGroupIsDefault)
                        {
                            content.OpenComponent<FluentIcon<Size20.Checkmark>>(0);
                            content.AddComponentParameter(1, "Value", new Size20.Checkmark());
                            content.AddComponentParameter(2, "Title", "Is System Default");
                            content.CloseComponent();
                        }
                    }));
                    builder.CloseComponent();
                    break;

                case "UpdatedUTC":
                    // Renders the group's UpdatedUTC value as a sortable date column with a
                    // tooltip.
                    builder.OpenComponent<PropertyColumnDateTimeUTC<ModelWrapper>>(90);
                    builder.AddComponentParameter(91, "Sortable", true);
                    builder.AddComponentParameter(92, "Tooltip", true);
                    builder.AddComponentParameter(93, "Title", "Date Updated");
                    builder.AddComponentParameter(94, "Property", (Expression<Func<ModelWrapper, DateTime?>>)(c => c.GroupListModel.UpdatedUTC));
                    builder.CloseComponent();
                    break;
            }
        }
    }

    /// <summary>
    /// Builds the search box used in the options of each filter column. oninput feeds the live
    /// filter handler, while Value, ValueChanged and ValueExpression bind the current filter
    /// string. Autofocus puts the cursor in the field when it is shown.
    /// </summary>
    private RenderFragment SearchBox(string placeholder, string value, Action<ChangeEventArgs> onInput, Action<string> onValueChanged, Expression<Func<string>> valueExpression) => builder =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "search-box");
        builder.OpenComponent<FluentSearch>(2);
        builder.AddComponentParameter(3, "Autofocus", true);
        builder.AddComponentParameter(4, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, onInput));
        builder.AddComponentParameter(5, "Placeholder", placeholder);
        builder.AddComponentParameter(6, "Value", value);
        builder.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<string>(this, onValueChanged));
        builder.AddComponentParameter(8, "ValueExpression", valueExpression);
        builder.CloseComponent();
        builder.CloseElement();
    };
}
