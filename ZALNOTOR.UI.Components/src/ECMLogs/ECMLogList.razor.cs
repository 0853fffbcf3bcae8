/*
 * Shows stored log entries in a paged, level-filterable grid whose render tree is built by hand
 * instead of from markup. The DataFetcherComponent base runs GetDataBackgroundAsync, which reads
 * up to MAX_ITEMS of the newest entries from logViewerServiceV2 and wraps each in a ModelWrapper;
 * the render methods read that result back through GetDataSnapshot. A column layout manager is
 * created in OnInitializedAsync and loads its saved state after the first render, and it decides
 * which columns BuildColumns emits and in what order. The toolbar offers automatic refresh, an
 * Admin-policy clear, JSON export through a hidden download component, and column layout settings.
 */
using System;
using System.Linq.Expressions;


#pragma warning disable CA1416 

using System.Linq;
using System.Security.Policy;
using System.Threading;
using System.Threading.Tasks;

using ZALNOTOR.UI.Components.Components.ECMLogs;




using ZALNOTOR.UI.Components.Components.Tasks;

using ZenroRo.Core.Tools.Collections;
using ZenroRo.FluentUI.Common;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;
using ZenroRo.Elite.TotalClient.Abstractions.LoggingV2;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using ZenroRo.FluentUI.Common.DataGrid.ColumnLayouts;
using Microsoft;

using LogLevel = Microsoft.Extensions.Logging.LogLevel;
using Fluent = Microsoft.FluentUI.AspNetCore.Components;

namespace ZALNOTOR.UI.Components.Components.ECMLogs;

public class ECMLogList : DataFetcherComponent<ValueList<ECMLogList.ModelWrapper>>
{
    /// <summary>
    /// Created once in OnInitializedAsync and used by Dispose, OnAfterRenderAsync and every render
    /// method, so it is null before initialization.
    /// </summary>
    private IColumnLayoutManager columnLayoutManager;

    [Inject]
    private CEGlobalState CEGlobalState { get; set; }

    [Inject]
    private IColumnLayoutManagerFactory ColumnLayoutManagerFactory { get; set; }

    /// <summary>
    /// Read only when the manager is created in OnInitializedAsync, so changing it later does not
    /// affect the existing manager.
    /// </summary>
    [Parameter]
    public string ColumnLayoutKey { get; set; } = nameof(ECMLogList);

    /// <summary>
    /// Defaults to the identity function; like ColumnLayoutKey, it is handed to the factory once,
    /// at initialization.
    /// </summary>
    [Parameter]
    public Func<ColumnDTO, ColumnDTO> ColumnLayoutTransformation { get; set; } = x => x;

    public ECMLogList()
    {
    }

    [Inject]
    private ILogViewerServiceV2 logViewerServiceV2 { get; set; }

    [Inject]
    private IEliteNavigationService _eliteNavigationService { get; set; }

    /// <summary>
    /// The grid and the paginator share this one instance. BuildContent overwrites ItemsPerPage
    /// with CEGlobalState.ItemsPerPage on each render before either of them reads it.
    /// </summary>
    private readonly PaginationState pagination = new PaginationState
    {
        ItemsPerPage = 150
    };

    /// <summary>
    /// Upper bound on entries fetched per refresh; only the newest 10000 entries can ever appear in
    /// the grid.
    /// </summary>
    private readonly int MAX_ITEMS = 10000;

    /// <summary>
    /// Null shows every level; an empty array hides every row, because Contains is false for all of
    /// them.
    /// </summary>
    [Parameter]
    public LogLevel[] Filter { get; set; }

    /// <summary>
    /// Filters in memory with LINQ to Objects; AsQueryable only adapts the result to the grid's
    /// IQueryable Items parameter.
    /// </summary>
    private IQueryable<ModelWrapper> filteredItems(ValueList<ModelWrapper> _data)
    {
        var output = _data.AsQueryable();

        if (Filter!=null)
        {
            // For example, with Filter set to { Error, Critical }, Warning and Information rows
            // are dropped and the rest keep their fetched order.
            output = _data.Where(l => Filter.Contains(l.LogListModel.LogLevel)).AsQueryable();
        }
        return output;
    }

    /// <summary>
    /// Assigned by the component reference capture in BuildRenderTree, so it stays null until that
    /// tree has been rendered.
    /// </summary>
    private DownloadHidden _downloadhiddencontrol { get; set; }

    protected override async Task OnInitializedAsync()
    {
        columnLayoutManager = ColumnLayoutManagerFactory.Create<LogListModel>(
                    ColumnLayoutKey,
                    ColumnLayoutTransformation);

        // This subscription is removed in Dispose.
        columnLayoutManager.SomethingChanged += ColumnLayoutManager_SomethingChanged;

        await base.OnInitializedAsync();
    }

    private Task ColumnLayoutManager_SomethingChanged(object sender, EventArgs eventArgs)
    {
        // InvokeAsync moves the re-render onto the renderer's context, because the event may be
        // raised from another thread.
        return InvokeAsync(StateHasChanged);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            columnLayoutManager.SomethingChanged -= ColumnLayoutManager_SomethingChanged;
        }

        base.Dispose(disposing);
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // Saved layout loads only after the first render. Until it finishes,
            // columnLayoutManager.IsLoading keeps the grid in its loading state.
            await columnLayoutManager.LoadStateAsync(LifetimeCancellationToken);
            // Re-renders so that BuildColumns uses the columns from the loaded layout.
            await InvokeAsync(StateHasChanged);
        }

        await base.OnAfterRenderAsync(firstRender);
    }

    public Task ButtonExportClick(MouseEventArgs mouseEventArgs)
    {
        // Exports the whole fetched snapshot, including rows that Filter hides from the grid.
        var data_local = GetDataSnapshot();
        return _downloadhiddencontrol.DownloadObjectAsJson(data_local, "Logs");
    }

    private async Task ButtonClear(MouseEventArgs mouseEventArgs)
    {
        var local = GetDataSnapshot();
        if (local != null)
        {
            // The boundary is the newest timestamp in the snapshot, so entries that arrived after
            // the last fetch are later than it. An empty snapshot gives DateTime.MinValue. For
            // example, if the newest shown row is at 10:15:00, ClearBeforeAsync receives 10:15:00.
            var maxmDate = local.Any() ? local.Max(x => x.LogListModel.WhenUTC) : DateTime.MinValue;
            await logViewerServiceV2.ClearBeforeAsync(maxmDate, CancellationToken.None);
        }
    }

    protected override Task<DataFetcherOptions> SetDataFetcherOptionsAsync(
            DataFetcherOptions options)
    {
        // Gives an empty list before the first fetch completes; BuildContent still guards against
        // a null snapshot.
        options.DefaultValue = Array.Empty<ModelWrapper>();

        options.AutomaticRefreshThrottleTimeSpan = TimeSpan.FromSeconds(1);

        // CEGlobalState is included because BuildContent reads ItemsPerPage from it, so a change
        // there needs a fresh render.
        options.AutomaticRefreshEvents = new DataFetcherRefreshEvent[]
        {
                CreateRefreshEvent(logViewerServiceV2),
                CreateRefreshEvent(CEGlobalState)
        };

        return base.SetDataFetcherOptionsAsync(options);
    }


    protected override async Task<ValueList<ModelWrapper>> GetDataBackgroundAsync(CancellationToken cancellationToken)
    {
        // The predicate passes every entry, so no level filtering happens here; Filter is applied
        // later, at render time, by filteredItems.
        var logList = await logViewerServiceV2.GetLogsOrderedByWhenDescendingAsync(0, MAX_ITEMS, x => true, CancellationToken.None);
        // Copies each entry into a LogListModel, mapping LogMessage to Message and turning a null
        // StackTrace into an empty string so the Details text column always gets a string.
        var ret = logList.ToArray().Select(x => new LogListModel()
        {
            LogEntryUUID = x.LogEntryUUID,
            WhenUTC = x.WhenUTC,
            LogLevel = x.LogLevel,
            StackTrace = x.StackTrace ?? "",
            Message = x.LogMessage,
            Category = x.Category

        }).ToArray().Select(x => new ModelWrapper(x)).ToList();

        return ret;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed constants that Blazor uses to match nodes between renders.
        // Each helper below uses its own range (5–36 and 96–98 here and in BuildToolbar, 37–95 in
        // the column and cell builders), so those numbers must not be reused.
        builder.OpenComponent<DownloadHidden>(0);
        builder.AddComponentReferenceCapture(1, value => _downloadhiddencontrol = (DownloadHidden)value);
        builder.CloseComponent();
        builder.AddMarkupContent(2, "\r\n");
        builder.OpenComponent<ECMErrorBoundary>(3);
        // The toolbar, grid and paginator render as the child content of ECMErrorBoundary, while
        // DownloadHidden stays outside it.
        builder.AddAttribute(4, "ChildContent", (RenderFragment)BuildContent);
        builder.CloseComponent();
    }

    private void BuildContent(RenderTreeBuilder builder)
    {
        // A null snapshot becomes an empty list, so the toolbar's Any() check and filteredItems
        // never receive null.
        var data = GetDataSnapshot() ?? new ValueList<ModelWrapper>();
        pagination.ItemsPerPage = CEGlobalState.ItemsPerPage;

        builder.OpenComponent<FluentToolbar>(5);
        // The snapshot is passed to the toolbar so the Clear button can be disabled when nothing
        // has been fetched.
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(toolbar => BuildToolbar(toolbar, data)));
        builder.CloseComponent();
        builder.AddMarkupContent(26, "\r\n\r\n    ");
        builder.OpenElement(27, "div");
        builder.AddAttribute(28, "class", "widegrid");
        builder.AddAttribute(29, "style", "overflow-x: scroll;");
        builder.OpenComponent<FluentDataGrid<ModelWrapper>>(30);
        // Keying rows by UUID lets the grid match rows across refreshes, even when new entries
        // shift the order.
        builder.AddComponentParameter(31, "ItemKey", (Func<ModelWrapper, object>)(i => i.LogListModel.LogEntryUUID));
        // Stays in the loading state while either the data fetch or the layout load is still in
        // progress.
        builder.AddComponentParameter(32, "Loading", IsLoading || columnLayoutManager.IsLoading);
        // Sorting and paging in the grid work on the filtered set, not on the full snapshot.
        builder.AddComponentParameter(33, "Items", filteredItems(data));
        builder.AddComponentParameter(34, "Pagination", pagination);
        builder.AddComponentParameter(35, "ResizableColumns", true);
        builder.AddAttribute(36, "ChildContent", (RenderFragment)BuildColumns);
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(96, "\r\n    ");
        builder.OpenComponent<FluentPaginator>(97);
        builder.AddComponentParameter(98, "State", pagination);
        builder.CloseComponent();
    }

    private void BuildToolbar(RenderTreeBuilder builder, ValueList<ModelWrapper> data)
    {
        builder.OpenComponent<ButtonsAutomaticRefresh>(7);
        // Passing this component works because its base implements IAutomaticRefresh, which lets
        // the buttons control this list's own refresh.
        builder.AddComponentParameter(8, "AutomaticRefreshers", new IAutomaticRefresh[] { this });
        builder.CloseComponent();
        builder.AddMarkupContent(9, "\r\n        ");

        builder.OpenComponent<FluentSecureButton>(10);
        // Clear is a FluentSecureButton carrying the Admin policy; Export below is a plain
        // FluentButton with no policy.
        builder.AddComponentParameter(11, "Policy", "Admin");
        builder.AddComponentParameter(12, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ButtonClear));
        builder.AddComponentParameter(13, "IconStart", (Fluent.Icon)new Fluent.Icons.Regular.Size20.Eraser());
        // Disabled when the unfiltered snapshot is empty, even if Filter would already hide every
        // row.
        builder.AddComponentParameter(14, "Disabled", !data.Any());
        builder.AddAttribute(15, "ChildContent", (RenderFragment)(content => content.AddContent(16, "Clear All")));
        builder.CloseComponent();
        builder.AddMarkupContent(17, "\r\n        ");

        builder.OpenComponent<FluentButton>(18);
        builder.AddComponentParameter(19, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ButtonExportClick));
        builder.AddComponentParameter(20, "IconStart", (Fluent.Icon)new Fluent.Icons.Regular.Size20.SaveCopy());
        builder.AddAttribute(21, "ChildContent", (RenderFragment)(content => content.AddContent(22, "Export")));
        builder.CloseComponent();
        builder.AddMarkupContent(23, "\r\n        ");

        builder.OpenComponent<FluentColumnLayoutSettingButton>(24);
        builder.AddComponentParameter(25, "ColumnLayoutManager", columnLayoutManager);
        builder.CloseComponent();
    }

    private void BuildColumns(RenderTreeBuilder builder)
    {
        // Emits columns in the manager's order and skips hidden ones; column names that match no
        // case below produce no column.
        foreach (var column in columnLayoutManager.GetColumns())
        {
            if (column.Visible)
            {
                switch (column.ColumnName)
                {
                    case "LogEntryUUID":
                        builder.OpenComponent<TemplateColumn<ModelWrapper>>(37);
                        builder.AddComponentParameter(38, "Sortable", (bool?)true);
                        builder.AddComponentParameter(39, "Tooltip", true);
                        builder.AddComponentParameter(40, "Title", "UUID");
                        builder.AddComponentParameter(41, "SortBy", GridSort<ModelWrapper>.ByAscending(x => x.LogListModel.LogEntryUUID));
                        builder.AddAttribute(42, "ChildContent", (RenderFragment<ModelWrapper>)UuidCell);
                        builder.CloseComponent();
                        break;

                    case "WhenUTC":
                        builder.OpenComponent<PropertyColumnDateTimeUTC<ModelWrapper>>(48);
                        // The timestamp cell links to the same details target as the UUID cell,
                        // built from the entry's UUID.
                        builder.AddComponentParameter(49, "HrefProperty", (Expression<Func<ModelWrapper, string>>)(x => _eliteNavigationService.GetAreaDetails("Logs", x.LogListModel.LogEntryUUID)));
                        builder.AddComponentParameter(50, "Property", (Expression<Func<ModelWrapper, DateTime?>>)(c => c.LogListModel.WhenUTC));
                        builder.AddComponentParameter(51, "Sortable", (bool?)true);
                        builder.AddComponentParameter(52, "Tooltip", true);
                        builder.AddComponentParameter(53, "Title", "When (UTC)");
                        builder.CloseComponent();
                        break;

                    case "LogLevel":
                        builder.OpenComponent<TemplateColumn<ModelWrapper>>(54);
                        builder.AddComponentParameter(55, "Sortable", (bool?)true);
                        builder.AddComponentParameter(56, "Tooltip", true);
                        builder.AddComponentParameter(57, "Title", "Level");
                        builder.AddComponentParameter(58, "SortBy", GridSort<ModelWrapper>.ByAscending(x => x.LogListModel.LogLevel));
                        builder.AddAttribute(59, "ChildContent", (RenderFragment<ModelWrapper>)LevelCell);
                        builder.CloseComponent();
                        break;

                    case "Message":
                        // AddTextColumn uses five numbers from the given start: 81–85 for Message,
                        // 86–90 for Category and 91–95 for StackTrace, all below the 96 used in
                        // BuildContent.
                        AddTextColumn(builder, 81, c => c.LogListModel.Message, "Message");
                        break;

                    case "Category":
                        AddTextColumn(builder, 86, c => c.LogListModel.Category, "Category");
                        break;

                    case "StackTrace":
                        // The stack trace column is titled Details.
                        AddTextColumn(builder, 91, c => c.LogListModel.StackTrace, "Details");
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Opens a sortable, tooltip-enabled text column and uses sequence through sequence + 4, so
    /// callers must leave that whole range free.
    /// </summary>
    private static void AddTextColumn(RenderTreeBuilder builder, int sequence, Expression<Func<ModelWrapper, string>> property, string title)
    {
        builder.OpenComponent<PropertyColumn<ModelWrapper, string>>(sequence);
        builder.AddComponentParameter(sequence + 1, "Property", property);
        builder.AddComponentParameter(sequence + 2, "Sortable", (bool?)true);
        builder.AddComponentParameter(sequence + 3, "Tooltip", true);
        builder.AddComponentParameter(sequence + 4, "Title", title);
        builder.CloseComponent();
    }

    /// <summary>
    /// Renders the UUID as a hypertext-style anchor to the entry's details, using sequence numbers
    /// 43–47.
    /// </summary>
    private RenderFragment UuidCell(ModelWrapper context) => builder =>
    {
        builder.OpenComponent<FluentAnchor>(43);
        builder.AddComponentParameter(44, "Href", _eliteNavigationService.GetAreaDetails("Logs", context.LogListModel.LogEntryUUID));
        builder.AddComponentParameter(45, "Appearance", (Fluent.Appearance?)Fluent.Appearance.Hypertext);
        builder.AddAttribute(46, "ChildContent", (RenderFragment)(content => content.AddContent(47, context.LogListModel.LogEntryUUID)));
        builder.CloseComponent();
    };

    /// <summary>
    /// Renders an icon followed by the level name in a horizontal stack.
    /// </summary>
    private RenderFragment LevelCell(ModelWrapper context) => builder =>
    {
        builder.OpenComponent<FluentStack>(60);
        builder.AddComponentParameter(61, "Orientation", Fluent.Orientation.Horizontal);
        builder.AddAttribute(62, "ChildContent", (RenderFragment)(stack =>
        {
            // Error and Critical share the TagError icon. Information uses the Info icon in the
            // Success color. Levels with no case here, such as Trace or None, fall to an uncolored
            // Bookmark.
            switch (context.LogListModel.LogLevel)
            {
                case LogLevel.Debug:
                    stack.OpenComponent<FluentIcon<Fluent.Icons.Filled.Size24.Bug>>(63);
                    stack.AddComponentParameter(64, "Color", (Fluent.Color?)Fluent.Color.Neutral);
                    stack.AddComponentParameter(65, "Value", new Fluent.Icons.Filled.Size24.Bug());
                    stack.CloseComponent();
                    break;
                case LogLevel.Warning:
                    stack.OpenComponent<FluentIcon<Fluent.Icons.Filled.Size24.Warning>>(66);
                    stack.AddComponentParameter(67, "Color", (Fluent.Color?)Fluent.Color.Warning);
                    stack.AddComponentParameter(68, "Value", new Fluent.Icons.Filled.Size24.Warning());
                    stack.CloseComponent();
                    break;
                case LogLevel.Error:
                case LogLevel.Critical:
                    stack.OpenComponent<FluentIcon<Fluent.Icons.Filled.Size24.TagError>>(69);
                    stack.AddComponentParameter(70, "Color", (Fluent.Color?)Fluent.Color.Error);
                    stack.AddComponentParameter(71, "Value", new Fluent.Icons.Filled.Size24.TagError());
                    stack.CloseComponent();
                    break;
                case LogLevel.Information:
                    stack.OpenComponent<FluentIcon<Fluent.Icons.Filled.Size24.Info>>(72);
                    stack.AddComponentParameter(73, "Color", (Fluent.Color?)Fluent.Color.Success);
                    stack.AddComponentParameter(74, "Value", new Fluent.Icons.Filled.Size24.Info());
                    stack.CloseComponent();
                    break;
                default:
                    stack.OpenComponent<FluentIcon<Fluent.Icons.Filled.Size24.Bookmark>>(75);
                    stack.AddComponentParameter(76, "Value", new Fluent.Icons.Filled.Size24.Bookmark());
                    stack.CloseComponent();
                    break;
            }

            stack.OpenComponent<FluentLabel>(77);
            stack.AddComponentParameter(78, "Typo", Fluent.Typography.Body);
            // The label shows the enum name, so Critical still reads Critical even though it
            // shares Error's icon.
            stack.AddAttribute(79, "ChildContent", (RenderFragment)(label => label.AddContent(80, context.LogListModel.LogLevel.ToString())));
            stack.CloseComponent();
        }));
        builder.CloseComponent();
    };

    /// <summary>
    /// Wraps a LogListModel as the grid's row type. Because it is a record, two wrappers are equal
    /// when their LogListModel values are equal, and Deconstruct returns that single value.
    /// </summary>
    public record ModelWrapper
    {
        public ModelWrapper(LogListModel LogListModel)
        {            
            this.LogListModel = LogListModel;
        }

        public LogListModel LogListModel { get; init; }

        public void Deconstruct(out LogListModel LogListModel)
        {
            LogListModel = this.LogListModel;
        }
    }
}
