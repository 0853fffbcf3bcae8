/*
 * Fetches all notifications from the notification service and wraps each one in a record that
 * marks whether it is new. The list can be narrowed to a UUID list supplied by the parent, and it
 * is shown in a paged, sortable grid that can be filtered by message text and type. The data
 * fetcher base runs the fetch and refetches whenever the notification service or the global state
 * raises a refresh event. A column layout manager is created on initialization, loaded after the
 * first render, and triggers re-renders until disposal. Selected rows can be exported as JSON or
 * cleared after a confirmation dialog.
 */
using ZenroRo.Elite.TotalClient.Abstractions.NotificationV2;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;

using CEGlobalState = ZALNOTOR.UI.Components.CEGlobalState;

using ZenroRo.Elite.TotalClient.Abstractions.RemoteServicesV2;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using ZALNOTOR.UI.Components.Components.Tasks;
using ZenroRo.FluentUI.Common;
using static Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size24;
using Microsoft.AspNetCore.Authorization;
using System.Collections.Immutable;
using ZenroRo.FluentUI.Common.DataGrid.ColumnLayouts;
using ZenroRo.Core.Tools.AsyncEvent;
using ZenroRo.FluentUI.Common.DataGrid;
using ZenroRo.Core.Tools.Collections;

namespace ZALNOTOR.UI.Components.Components.Notifications;

public partial class NotificationListView : DataFetcherComponent<ValueList<NotificationListView.ModelWrapper>>
{
    /// <summary>
    /// When this is non-null, GetDataBackgroundAsync keeps only notifications whose UUID string is
    /// in this array; null keeps every notification.
    /// </summary>
    [Parameter]
    public string[]? DeviceGroupUUIDFilter { get; set; }

    [Inject]
    private INotificationServiceV2 NotificationService { get; set; } = default!;

    [Inject]
    private CEGlobalState CEGlobalState { get; set; } = default!;

    [Inject]
    private IEliteNavigationService NavigationService { get; set; } = default!;

    [Inject]
    private IDialogService DialogService { get; set; } = default!;

    [Inject]
    private IRemoteServiceV2 RemoteService { get; set; } = default!;

    [Inject]
    private IColumnLayoutManagerFactory ColumnLayoutManagerFactory { get; set; } = default!;

    [Parameter]
    public string ColumnLayoutKey { get; set; } = nameof(NotificationListView);

    [Parameter]
    public Func<ColumnDTO, ColumnDTO> ColumnLayoutTransformation { get; set; } = x => x;

    [Parameter]
    public MessageTypes[]? typeFilter { get; set; }

    /// <summary>
    /// Working copy of typeFilter that OnStatusFilterChanged edits, so the parent's array is never
    /// mutated; null means no type filtering.
    /// </summary>
    private List<MessageTypes>? _typeFilterCopy;

    IReadOnlyList<ModelWrapper> DeviceGroups = Array.Empty<ModelWrapper>();
    /// <summary>
    /// Replaced after every fetch with the new wrapper instances whose UUIDs were selected before
    /// the fetch.
    /// </summary>
    private IEnumerable<ModelWrapper> SelectedItems = Array.Empty<ModelWrapper>();

    PaginationState pagination = new PaginationState { ItemsPerPage = 150 };
    List<Task> RemoteUploadTasks = new();
    private DownloadHidden? _downloadhiddencontrol { get; set; }

    string PublishMessage = string.Empty;

    [Parameter]
    public ImmutableList<string>? OptionalFieldsToLoad { get; set; }

    string messageFilter = string.Empty;

    /// <summary>
    /// In these sorts, ThenAlwaysDescending keeps dismissed rows (true) ahead of undismissed ones
    /// whichever way the primary column is sorted.
    /// </summary>
    readonly GridSort<ModelWrapper> sortByUUID = GridSort<ModelWrapper>.ByAscending(c => c.NotificationModel.NotificationUUID).ThenAlwaysDescending(c => c.NotificationModel.IsDismissed).ThenAscending(c => c.NotificationModel.When);
    readonly GridSort<ModelWrapper> sortByMessage = GridSort<ModelWrapper>.ByAscending(c => c.NotificationModel.NotificationMessage).ThenAlwaysDescending(c => c.NotificationModel.IsDismissed).ThenDescending(c => c.NotificationModel.When);
    readonly GridSort<ModelWrapper> sortByUpdatedDate = GridSort<ModelWrapper>.ByAscending(c => c.NotificationModel.When);
    readonly GridSort<ModelWrapper> sortByType = GridSort<ModelWrapper>.ByDescending(c => c.NotificationModel.NotificationType).ThenAlwaysDescending(c => c.NotificationModel.IsDismissed).ThenAlwaysDescending(c => c.NotificationModel.When);

    /// <summary>
    /// Matches message text case-insensitively under the current culture, so an empty messageFilter
    /// matches every row; the type filter then applies only when _typeFilterCopy is set.
    /// </summary>
    private IQueryable<ModelWrapper> FilterItems(IQueryable<ModelWrapper> _data)
    {
        if(_data is null)
            return Enumerable.Empty<ModelWrapper>().AsQueryable();

        IQueryable<ModelWrapper> tmpResult = _data.Where(x => x.NotificationModel.NotificationMessage.Contains(messageFilter, StringComparison.CurrentCultureIgnoreCase));

        if(_typeFilterCopy != null)
        {
            tmpResult = tmpResult.Where(x => _typeFilterCopy.Contains(x.NotificationModel.NotificationType));
        }

        return tmpResult.AsQueryable();
    }
    private IColumnLayoutManager? columnLayoutManager;

    /// <summary>
    /// Filled once on the first fetch and null until then; the UUIDs it holds are never marked new.
    /// </summary>
    private HashSet<string>? previouslyExistingUUIDs = null;

    protected override async Task OnInitializedAsync()
    {
        // The manager must exist before OnAfterRenderAsync loads its state and before Dispose
        // unsubscribes, because both dereference it with "!".
        columnLayoutManager = ColumnLayoutManagerFactory.Create<NotificationListModel>(ColumnLayoutKey, ColumnLayoutTransformation);

        columnLayoutManager.SomethingChanged += ColumnLayoutManager_SomethingChanged;
        await base.OnInitializedAsync();
    }

    protected override void OnParametersSet()
    {
        // Runs on every parameter set, so any checkbox changes made through OnStatusFilterChanged
        // are replaced by the parent's array again.
        _typeFilterCopy = typeFilter?.ToList() ?? null;

        base.OnParametersSet();
    }
    Task ColumnLayoutManager_SomethingChanged(object sender, EventArgs eventArgs)
    {
        // InvokeAsync marshals the re-render onto the renderer's context, since the layout event
        // may fire from another thread.
        return InvokeAsync(StateHasChanged);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            columnLayoutManager!.SomethingChanged -= ColumnLayoutManager_SomethingChanged;
        }

        base.Dispose(disposing);
    }


    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // Saved layout state is loaded only once, after the first render, and the component
            // then re-renders so the columns reflect it.
            await columnLayoutManager!.LoadStateAsync(LifetimeCancellationToken);
            await InvokeAsync(StateHasChanged);
        }

        await base.OnAfterRenderAsync(firstRender);
    }


    public async Task ButtonExportClick(MouseEventArgs mouseEventArgs)
    {
        // Only the currently selected rows are exported, not the filtered grid contents.
        await _downloadhiddencontrol!.DownloadObjectAsJson(SelectedItems, "Notifications");
    }
    private async Task ClearNotifications()
    {
        var messageConfirm = new ZenroRo.FluentUI.Common.ConfirmModel($"Are you sure you want to clear these notifications?");
        DialogParameters dialogParameters = new()
        {
            Title = "Confirmation",
            PrimaryAction = "OK",
            SecondaryAction = "Cancel",
            TrapFocus = true,
            Modal = true,
            PreventScroll = true,
        };
        var dialog = await DialogService.ShowDialogAsync<ZenroRo.FluentUI.Common.ConfirmDialog>(messageConfirm, dialogParameters);
        var result = await dialog.Result;

        if (!result.Cancelled)
        {
            // Clears by the full notification UUID objects, then starts a refetch so cleared items
            // update in the grid.
            await NotificationService.SetNotificationsClearAsync(SelectedItems.Select(x => x.NotificationModel.notifUUID).ToArray(), CancellationToken.None);
            ManualRefreshDataAsync();
        }
    }

    private void HandleMessageFilter(ChangeEventArgs args)
    {
        if(args.Value is string _value)
        {
            messageFilter = _value;
        }
    }

    private void HandleMessageClear()
    {
        // Whitespace-only input such as "  " is reset to empty; any other text is left as it is.
        if(string.IsNullOrWhiteSpace(messageFilter))
        {
            messageFilter = string.Empty;
        }
    }

    protected override Task<DataFetcherOptions> SetDataFetcherOptionsAsync(DataFetcherOptions options)
    {
        // The grid gets an empty list to show before the first fetch completes.
        options.DefaultValue = new ValueList<ModelWrapper>();
        options.AutomaticRefreshEvents = new[]
        {
                 CreateRefreshEvent(NotificationService!),
                 CreateRefreshEvent(CEGlobalState!),
             };

        return base.SetDataFetcherOptionsAsync(options);
    }

    protected override async Task<ValueList<ModelWrapper>> GetDataBackgroundAsync(CancellationToken cancellationToken)
    {
        // Captures the selected UUIDs before reloading so the selection can be mapped onto the
        // freshly built wrappers.
        var map = SelectedItems.Select(x => x.NotificationModel.NotificationUUID).ToHashSet();

        var raw = (await NotificationService!.GetAllNotificationsAsync(CancellationToken.None)).ToArray();

        // Filter this here if we got a filter from our parent component
        if (DeviceGroupUUIDFilter != null)
        {
            raw = raw.Where(x => DeviceGroupUUIDFilter.Contains(x.NotificationUUID.UUID)).ToArray();
        }

        // On the first fetch, remember which notifications already existed so that later ones are marked as new.
        previouslyExistingUUIDs ??= raw.Select(x => x.NotificationUUID.UUID).ToHashSet();

        // For example, if the first fetch returns A and B and a later fetch returns A, B and C,
        // only C's wrapper gets IsNew = true.
        var _data = raw.Select(d => new NotificationListModel
        {
            NotificationUUID = d.NotificationUUID.UUID,
            notifUUID = d.NotificationUUID,
            NotificationMessage = d.NotificationMessage,
            IsDismissed = d.IsDismissed,
            NotificationType = d.NotificationType,
            When = d.When,
        }).ToArray().Select(x => new ModelWrapper(x) { IsNew = !previouslyExistingUUIDs.Contains(x.NotificationUUID) }).ToList();

        // Rows that disappeared drop out of the selection, while the rows that remain are
        // reselected through their new instances.
        SelectedItems = _data.Where(x => map.Contains(x.NotificationModel.NotificationUUID)).ToList();

        return (ValueList<ModelWrapper>)_data;
    }

    protected void OnStatusFilterChanged(MessageTypes x, bool isVisible)
    {
        // For example, starting with a null filter and turning on type T gives [T]; turning T off
        // leaves an empty list, which becomes null so every type shows again.
        var tmpFilter = _typeFilterCopy is null ? new List<MessageTypes>() : _typeFilterCopy;

        if (isVisible && !tmpFilter.Contains(x))
        {
            tmpFilter.Add(x);
        }
        else
        {
            tmpFilter.Remove(x);
        }

        _typeFilterCopy = tmpFilter.Count > 0 ? tmpFilter : null;
    }

    /// <summary>
    /// When no type filter is set, every checkbox reads as unchecked even though all types are
    /// shown.
    /// </summary>
    private bool StatusFilterCheck(MessageTypes x) => _typeFilterCopy?.Contains(x) ?? false;

    /// <summary>
    /// As a record, it compares by NotificationModel and IsNew rather than by reference.
    /// </summary>
    public record ModelWrapper(NotificationListModel NotificationModel) : IEquatable<ModelWrapper>
    {
        public bool IsNew { get; init; }
    }
}
