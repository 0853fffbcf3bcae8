/*
 * Shows one log entry, looked up by LogUUID, in a data-fetching Blazor component.
 * GetDataBackgroundAsync loads the entry through the injected log service and wraps it in
 * ViewWrapperModel. SetDataFetcherOptionsAsync sets a null default and registers refresh events
 * for the log service and the global state. ButtonExportClick downloads the current snapshot as
 * JSON through the hidden download control.
 */
using ZALNOTOR.UI.Components.Components.Tasks;
using ZenroRo.Elite.TotalClient.Abstractions.LoggingV2;
using ZenroRo.FluentUI.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;
using static Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size20;
using static Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size24;
using System.Threading.Tasks;

namespace ZALNOTOR.UI.Components.Components.ECMLogs;

public partial class ECMLogDetailView : DataFetcherComponent<ECMLogDetailView.ViewWrapperModel>
{
    [Parameter]
    public required string LogUUID { get; set; }

    [Inject]
    private ILogViewerServiceV2 LogService { get; set; }

    [Inject]
    private CEGlobalState CEGlobalState { get; set; }

    readonly PaginationState pagination = new PaginationState { ItemsPerPage = 1 };

    private DownloadHidden? _downloadhiddencontrol { get; set; }

    public Task ButtonExportClick(MouseEventArgs mouseEventArgs)
    {
        var _data = GetDataSnapshot();
        // With no snapshot, the click throws ArgumentNullException and nothing is downloaded.
        ArgumentNullException.ThrowIfNull(_data, nameof(_data));
        return _downloadhiddencontrol.DownloadObjectAsJson(_data, $"Logs");
    }
    public record ViewWrapperModel(LogEntryDTOV2 Notification);

    protected override Task<DataFetcherOptions> SetDataFetcherOptionsAsync(DataFetcherOptions options)
    {
        options.DefaultValue = null;
        options.AutomaticRefreshEvents =
        [
            CreateRefreshEvent(LogService),
            CreateRefreshEvent(CEGlobalState),
        ];
        return base.SetDataFetcherOptionsAsync(options);
    }

    protected override async Task<ViewWrapperModel> GetDataBackgroundAsync(CancellationToken cancellationToken)
    {
        // The cancellation token is not passed to the service call.
        return new ViewWrapperModel(await LogService.GetLogEntryAsync(LogUUID));
    }
}
