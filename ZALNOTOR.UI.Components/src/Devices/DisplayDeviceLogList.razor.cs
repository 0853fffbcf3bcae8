/*
 * Shows the log entries of one device in a grid whose columns come from a saved, adjustable
 * layout. Logs are fetched through the device service, mapped into list models, sorted newest
 * first and wrapped for the grid. The layout manager is created on initialization, its saved state
 * is loaded after the first render, and each layout change recomputes the CSS column template from
 * the count of visible columns. Changes in the global state or the device service trigger a
 * refetch, at most once per second.
 */
using ZenroRo.Core.Tools;
using ZenroRo.Core.Tools.Collections;
using ZenroRo.Elite.TotalClient.Abstractions.DeviceV2;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using ZenroRo.FluentUI.Common;
using ZenroRo.FluentUI.Common.DataGrid;
using ZenroRo.FluentUI.Common.DataGrid.ColumnLayouts;
using ZALNOTOR.UI.Components.Components.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.FluentUI.AspNetCore.Components;
using static Microsoft.FluentUI.AspNetCore.Components.Icons.Filled.Size16;
using static Microsoft.FluentUI.AspNetCore.Components.Icons.Filled.Size20;
using static Microsoft.FluentUI.AspNetCore.Components.Icons.Filled.Size24;
using static Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size16;
using static Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size20;

namespace ZALNOTOR.UI.Components.Components.Devices;
public partial class DisplayDeviceLogList : DataFetcherComponent<ValueList<DisplayDeviceLogList.ModelWrapper>>
{
    [Inject]
    private CEGlobalState CEGlobalState { get; set; }
    [Inject]
    private IColumnLayoutManagerFactory ColumnLayoutManagerFactory { get; set; }
    [Inject]
    private IDeviceServiceV2 deviceServiceV2 { get; set; }

    [Inject]
    private IEliteNavigationService NavigationService { get; set; }

    [Parameter]
    public required string DeviceUUID { get; set; }

    [Parameter]
    public string ColumnLayoutKey { get; set; } = "DisplayDeviceLogList";

    [Parameter]
    public Func<ColumnDTO, ColumnDTO> ColumnLayoutTransformation { get; set; } = x => x;

    private DownloadHidden _downloadhiddencontrol { get; set; }

    /// <summary>
    /// Shows 150 log entries per page.
    /// </summary>
    private readonly PaginationState pagination = new PaginationState() { ItemsPerPage = 150 };

    /// <summary>
    /// Starts with one column until the saved layout has been loaded after the first render.
    /// </summary>
    private string deviceLogGridTemplateColumns = "repeat(1, 1fr)";

    private IColumnLayoutManager columnLayoutManager;

    /// <inheritdoc/>
    protected override async Task OnInitializedAsync()
    {
        // Runs before any render, so the handlers below and OnAfterRenderAsync always find the
        // manager set; the key and transformation are read only here.
        columnLayoutManager = ColumnLayoutManagerFactory.Create<DeviceLogListModel>(ColumnLayoutKey, ColumnLayoutTransformation);
        columnLayoutManager.SomethingChanged += ColumnLayoutManager_SomethingChanged;

        await base.OnInitializedAsync();
    }

    /// <summary>
    /// Counts the visible columns, so four visible columns give "repeat(4, 1fr)"; InvokeAsync is
    /// used because the event may be raised outside the renderer's context.
    /// </summary>
    private Task ColumnLayoutManager_SomethingChanged(object sender, EventArgs eventArgs)
    {
        deviceLogGridTemplateColumns = $"repeat({columnLayoutManager.GetColumns().Where(x => x.Visible).Count()}, 1fr)";
        return InvokeAsync(StateHasChanged);
    }

    /// <inheritdoc/>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Unsubscribing keeps the manager from holding and calling back into a disposed
            // component.
            columnLayoutManager.SomethingChanged -= ColumnLayoutManager_SomethingChanged;
        }

        base.Dispose(disposing);
    }

    /// <inheritdoc/>
    protected override async Task OnParametersSetAsync()
    {
        await base.OnParametersSetAsync();
    }

    /// <inheritdoc/>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Loads the stored layout once, then rebuilds the column template and re-renders so the
        // grid shows the loaded column set.
        if (firstRender)
        {
            await columnLayoutManager.LoadStateAsync(LifetimeCancellationToken);
            deviceLogGridTemplateColumns = $"repeat({columnLayoutManager.GetColumns().Where(x => x.Visible).Count()}, 1fr)";
            await InvokeAsync(StateHasChanged);
        }

        await base.OnAfterRenderAsync(firstRender);
    }
    public async Task ButtonExportClick(MouseEventArgs mouseEventArgs)
    {
        // Exports whatever data the component currently holds, without fetching again.
        var data = this.GetDataSnapshot();
        await _downloadhiddencontrol.DownloadObjectAsJson(data, "Logs");

    }


    /// <inheritdoc/>
    protected override async Task<DataFetcherOptions> SetDataFetcherOptionsAsync(DataFetcherOptions options)
    {
        // Gives the grid an empty list to show before the first fetch completes.
        options.DefaultValue = (ValueList<ModelWrapper>)Array.Empty<ModelWrapper>();
        options.AutomaticRefreshThrottleTimeSpan = TimeSpan.FromSeconds(1);
        options.AutomaticRefreshEvents = new[]
        {
            CreateRefreshEvent(CEGlobalState),
            CreateRefreshEvent(deviceServiceV2)
        };

        return await base.SetDataFetcherOptionsAsync(options);
    }

    /// <inheritdoc/>
    protected override async Task<ValueList<ModelWrapper>> GetDataBackgroundAsync(CancellationToken cancellationToken)
    {
        var items = await deviceServiceV2.GetDeviceLogsAsync(DeviceUUID, cancellationToken);

        // Entries are ordered by WhenUTC descending before wrapping, so the newest log comes
        // first.
        return (ValueList<ModelWrapper>)items.Select(x => new DeviceLogListModel()
        {
            LogEntryUUID = x.LogEntryUUID,
            WhenUTC = x.WhenUTC,
            LogLevel = x.LogLevel,
            ExceptionNames = x.ExceptionNames,
            LogMessage = x.LogMessage,
            ExceptionMessages = x.ExceptionMessages,
            StackTrace = x.StackTrace,
            Notes = x.Notes,
            DeviceUUID = x.DeviceUUID,
            LogCategory = x.Category
        
        }).OrderByDescending(x => x.WhenUTC).ToArray().Select(x => new ModelWrapper(x)).ToList();
        }

    public record ModelWrapper(DeviceLogListModel DeviceLogListModel);
}
