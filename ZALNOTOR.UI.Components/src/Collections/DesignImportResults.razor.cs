using ZALNOTOR.UI.Components.Components.Common;
using ZenroRo.Core.Tools.BackgroundProgress;
using ZenroRo.Core.Tools.Collections;
using ZenroRo.Core.Tools.Tasks;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;
using ZenroRo.Elite.TotalClient.Abstractions.DeviceV2;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using ZenroRo.Elite.TotalClient.Abstractions.RemoteServicesV2;
using ZenroRo.FluentUI.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.FluentUI.AspNetCore.Components;
using System.Collections.Concurrent;
using System.Linq.Expressions;

namespace ZALNOTOR.UI.Components.Components.Collections;

public partial class DesignImportResults
{
    private readonly PaginationState pagination = new() { ItemsPerPage = 150 };

    private bool isRunning;

    private Task aggregateTask = Task.CompletedTask;

    [Inject]
    private CEGlobalState CEGlobalState { get; set; } = default!;

    [Inject]
    private IRemoteServiceV2 RemoteServiceV2 { get; set; } = default!;

    [Inject]
    public IDesignCollectionServiceV2 DesignCollectionServiceV2 { get; set; } = default!;

    [Inject]
    public IDesignCollectionEditorServiceV2 DesignCollectionEditorServiceV2 { get; set; } = default!;


    [Inject]
    private IDeviceServiceV2 DeviceServiceV2 { get; set; } = default!;

    [Inject]
    private IEliteNavigationService EliteNavigationService { get; set; } = default!;

    [Inject]
    private IDialogService DialogService { get; set; } = default!;

    [Parameter]
    public required string[] DeviceUUIDs { get; set; }

    protected override async Task<ValueList<Model>?> GetDataBackgroundAsync(CancellationToken cancellationToken)
    {
        // Get the previous data value
        var previousDataValue = GetDataSnapshot();
        // The fetcher's default value is an empty list, so a null snapshot here means the data was
        // never initialised rather than that there are no devices.
        ArgumentNullException.ThrowIfNull(previousDataValue, nameof(previousDataValue));

        // Get all device uuids we are concerned with.
        // Use these UUIDs as your source of truth.
        // Selected Items are UI-thread bound and not thread-safe, i.e., may cause issues with collection changed.
        var selectedDevices = (await DeviceServiceV2.GetDevicesAsync(CancellationToken.None)).Where(x=>DeviceUUIDs.Contains(x.DeviceUUID)).ToArray();

        // I am using this Llookup to keep track of state across refreshes until all devices are shown as complete.
        // I thought this approach would be more convienent.
        var dataLookup = previousDataValue.ToLookup(x => x.DeviceUUID);

        // Each refresh rebuilds the models from the device list, so status, exception and task are
        // copied forward by UUID. A device whose DesignCollectionUUID is set shows Completed
        // whatever its previous state; one missing from the previous data gets None, null and
        // null.
        return [..selectedDevices.Select(d => new Model(d.DeviceName,d.DeviceCode,d.DeviceUUID){
            
            // Has the correct design collection (assigned and not out of date)
            RemoteStatus = d.DesignCollectionUUID != null ? RemoteStatus.Completed : dataLookup[d.DeviceUUID].Select(x=>x.RemoteStatus).FirstOrDefault(),

            // Keep exception (if any happened)
            Exception = dataLookup[d.DeviceUUID].Select(x => x.Exception).FirstOrDefault(),
            
            // Keeps the main task, used later for the progress bar.
            RemoteTask = dataLookup[d.DeviceUUID].Select(x => x.RemoteTask).FirstOrDefault()
        })];
    }

    protected override Task<DataFetcherOptions> SetDataFetcherOptionsAsync(DataFetcherOptions options)
    {
        // An empty default lets the first background fetch find a non-null snapshot to carry state
        // from, and lets the page render before any devices load.
        options.DefaultValue = [];
        return base.SetDataFetcherOptionsAsync(options);
    }

    /// <summary>
    /// Starts importing the design collection on the matching devices in the background.
    /// </summary>
    /// <remarks>The method returns immediately after starting the background operation; it does not wait for
    /// completion or check for success. The status of each device is kept on its model.</remarks>
    /// <returns>A completed task.</returns>
    private Task RemoteTaskToDevices(Expression<Func<Model, bool>>? includePredicate = null)
    {
        // Set state for UI
        isRunning = true;

        // Start a background task, that sequentially calls all device in a queue with a limited number of concurrent tasks
        StartBackgroundRemoteTasksWaitforAll(includePredicate).ConfigureAwait(false);

        // Refresh UI
        InvokeAsync(StateHasChanged);

        // Return to caller
        return Task.CompletedTask;
    }

    /// <summary>
    /// The main logic/background task to import the design collection on the devices in a queue with a limited number of concurrent tasks.
    /// </summary>
    private async Task StartBackgroundRemoteTasksWaitforAll(Expression<Func<Model, bool>>? includePredicate = null)
    {
        // Use simple semaphore to guarantee run-once in FIFO order
        var semaphore = new SemaphoreSlim(CEGlobalState.ConcurrentRemoteTasks);

        // Yielding here lets the caller return before the snapshot is read and the statuses are
        // reset.
        await Task.Delay(1); // Default to background thread

        var data = GetDataSnapshot();
        ArgumentNullException.ThrowIfNull(data, nameof(data));

        // Apply predicate, if null will opperate on all data.
        includePredicate ??= x => true;

        // Set all data to intial state for opperation
        foreach (var item in data.AsQueryable().Where(includePredicate))
        {
            // Only items matching the predicate are reset, so a per-device retry leaves the other
            // rows' status and progress untouched.
            item.RemoteStatus = RemoteStatus.Pending;
            item.BackgroundProgressDTOs = new BackgroundProgressDTOs();
        }

        // Refresh UI
        InvokeAsync(StateHasChanged);


        // Use a concurrent bag to store task references
        var tasks = new ConcurrentBag<Task>();
        // The scheduler never gets more slots than there are devices; with 3 devices and a limit
        // of 10 it gets 3.
        CustomTaskScheduler scheduler = new (Math.Min(CEGlobalState.ConcurrentRemoteTasks, DeviceUUIDs.Length));

        // The outer task only queues the imports; it finishes once the loop has started the last
        // item, not when the imports end. The aggregate task is set inside it, so it must be
        // awaited before awaiting aggregateTask below.
        await new TaskFactory(LifetimeCancellationToken, TaskCreationOptions.None, TaskContinuationOptions.None, scheduler).StartNew(async () =>
        {
            // Create a semaphore-throttled sequential queue that enqueues all tasks FIFO.
            foreach (var item in data.AsQueryable().Where(includePredicate))
            {
                async Task RemoteTaskForItem(Model item)
                {
                    await Task.Delay(1); // Default to background thread

                    // Every exception, timeout and cancellation included, is caught here and
                    // stored on the model, so Task.WhenAll over these tasks does not fault because
                    // of a single device.
                    try
                    {
                        item.RemoteStatus = RemoteStatus.Running;

                        // Get task and save for later.
                        item.RemoteTask = RemoteServiceV2.ImportCollectionIfNeededAsync(item.DeviceUUID, progress =>
                        {
                            // Progress callbacks may arrive off the UI thread, so the render is
                            // marshalled through InvokeAsync.
                            item.BackgroundProgressDTOs = progress;
                            // Refresh UI
                            InvokeAsync(StateHasChanged);
                            return Task.CompletedTask;
                        }
                        , RemoteServiceDefaults.ImportCollectionIfNeededTimeout
                        , LifetimeCancellationToken
                        );

                        // Wait for it to complete in the background thread.
                        await item.RemoteTask;

                        // Success
                        item.RemoteStatus = RemoteStatus.Completed;
                    }
                    catch (Exception ex)
                    {
                        // Exception
                        item.RemoteStatus = RemoteStatus.Error;
                        item.Exception = ex;
                    }
                    finally
                    {
                        // Refresh UI
                        InvokeAsync(StateHasChanged);
                    }
                }

                // Wait for a slot (FIFO)
                await semaphore.WaitAsync(LifetimeCancellationToken);

                // Start and release from semaphore asap
                var task = RemoteTaskForItem(item);
                // Releasing in a continuation frees the slot whether the import succeeds or
                // throws, so a failed device never holds up the queue.
                _ = task.ContinueWith(t => semaphore.Release());
                tasks.Add(task); // track it
            }

            // Await all for clean-up.
            aggregateTask = Task.WhenAll(tasks);
            // Clearing isRunning and refetching happen only once every started import has
            // finished, which re-enables the buttons and drops the navigation lock.
            aggregateTask.ContinueWith(async t => 
            {
                isRunning = false;
                await ManualRefreshDataAsync();
            });
        });

        // Wait for all remote tasks to finish.
        await aggregateTask;
    }

    /// <summary>
    /// Statuses without a listed case, including None, are shown neutral.
    /// </summary>
    private Color GetStatusColor(RemoteStatus status) => status switch
    {
        RemoteStatus.Pending => Color.Warning,
        RemoteStatus.Completed => Color.Success,
        RemoteStatus.Error => Color.Error,
        RemoteStatus.Running => Color.Accent,
        _ => Color.Neutral
    };

    /// <summary>
    /// Fires only while isRunning renders the NavigationLock; choosing No cancels the dialog and
    /// keeps the user on the page.
    /// </summary>
    private async Task OnBeforeInternalNavigation(LocationChangingContext locationChangingContext)
    {
        var dialog = await DialogService.ShowConfirmationAsync("Are you sure you want to navigate away? \n Leaving may cause errors during importing", "Yes", "No");
        var result = await dialog.Result;

        if (result.Cancelled)
        {
            locationChangingContext.PreventNavigation();
        }
    }

    public record Model
    {
        public Model(string deviceName, string deviceCode, string deviceUUID)
        {
            DeviceName = deviceName;
            DeviceCode = deviceCode;
            DeviceUUID = deviceUUID;
        }

        public RemoteStatus RemoteStatus { get; set; }

        public string DeviceName { get; init; } = string.Empty;

        public string DeviceCode { get; init; } = string.Empty;

        public string DeviceUUID { get; init; } = string.Empty;

        public Exception? Exception { get; set; }

        public Task? RemoteTask { get; set; }

        public BackgroundProgressDTOs? BackgroundProgressDTOs;
    }

    /// <summary>
    /// Explicit values keep sorting by status in the grid in the order None, Pending, Running,
    /// Completed, Error.
    /// </summary>
    public enum RemoteStatus
    {
        None = 0,
        Pending = 1,
        Running = 2,
        Completed = 3,
        Error = 4,
    }
}
