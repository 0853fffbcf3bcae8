/*
 * Runs one asynchronous job per item in a list and shows the results live in a Blazor grid. The
 * list comes from the data fetcher base through GetDataFunc. DoBatchJobForAll marks every item
 * Pending and then starts DoBatchJobForItem for each one, with at most
 * CEGlobalState.ConcurrentRemoteTasks jobs in flight at once. Each item's status, timestamps,
 * exception and progress are written onto the item itself. runningTable and perDeviceCts record
 * which items are busy and how to cancel them. BuildRenderTree reads that shared state on every
 * re-render and draws the status counters, the overall progress bar, a navigation lock and the
 * per-item Cancel and Retry buttons.
 */
using ZALNOTOR.UI.Components.Components.Common;
using ZenroRo.Web.Tools;
using ZenroRo.Core.Tools;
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
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.FluentUI.AspNetCore.Components;
using Icons = Microsoft.FluentUI.AspNetCore.Components.Icons;
using System.Collections.Concurrent;
using System.Threading;

namespace ZALNOTOR.UI.Components.Components.Misc.BatchJob
{
    /// <summary>
    /// The item type must expose UUID, status, timing, retry, exception and progress members
    /// through IBatchJobModel. The fetched value is a ValueList of those items, and the component
    /// mutates the items in place while jobs run.
    /// </summary>
    public class BatchJobRunner<ResultModel> : DataFetcherComponent<ValueList<ResultModel>> where ResultModel : IEquatable<ResultModel>, IBatchJobModel
    {
        [Inject] IRemoteServiceV2 RemoteService { get; set; }
        [Inject]
        public IDesignCollectionServiceV2 DesignCollectionServiceV2 { get; set; }
        [Inject]
        public IDesignCollectionEditorServiceV2 DesignCollectionEditorServiceV2 { get; set; }
        [Inject] IDeviceServiceV2 DeviceService { get; set; }
        [Inject] IEliteNavigationService EliteNavigationService { get; set; }
        [Inject] IDialogService DialogService { get; set; }
        [Inject] ILogger<BatchJobRunner<ResultModel>> _logger { get; set; }

        [Inject] CEGlobalState CEGlobalState { get; set; }
        /// <summary>
        /// Used here only to decide between the grid and the "no devices" label: an empty array
        /// shows the label even when items exist.
        /// </summary>
        [Parameter] public required string[] UUIDs { get; set; }
        /// <summary>
        /// Receives the current snapshot and a cancellation token, and returns the list that
        /// becomes the new data.
        /// </summary>
        [Parameter] public required Func<ValueList<ResultModel>, CancellationToken, Task<ValueList<ResultModel>>> GetDataFunc { get; set; }
        /// <summary>
        /// The job contract: it receives the item, a progress callback and that item's own
        /// cancellation token. Returning normally marks the item Completed. Throwing
        /// OperationCanceledException marks it Cancelled, and any other exception marks it Error.
        /// </summary>
        [Parameter] public required Func<ResultModel, Func<BackgroundProgressDTOs, Task>, CancellationToken, Task> DoBatchJobFuncSingle { get; set; }
        [Parameter] public RenderFragment InputPreview { get; set; }
        [Parameter] public required RenderFragment<ResultModel> NameColumn { get; set; }
        [Parameter] public RenderFragment MiscColumns { get; set; }
        [Parameter] public string Policy { get; set; }
        [Parameter] public required GridSort<ResultModel> GridSortFunc { get; set; }
        [Parameter] public required string Title { get; set; }
        /// <summary>
        /// When this is null it counts as allowed; see CheckDisabledAll.
        /// </summary>
        [Parameter] public Func<bool> CanRunAll { get; set; }
        [Parameter] public Func<Task> OnStartAllAsync { get; set; }
        [Parameter] public Func<Task> OnStartOneAsync { get; set; }
        [Parameter] public Func<Task> OnFinishAllAsync { get; set; }
        [Parameter] public Func<Task> OnFinishOneAsync { get; set; }

        DesignCollectionDTOV2 DesignCollectionDTOV2 { get; set; }
        DesignDTOV2 DesignDTOV2 { get; set; }
        /// <summary>
        /// Kept as a field so the grid's current page survives re-renders; 150 rows per page.
        /// </summary>
        PaginationState pagination = new PaginationState { ItemsPerPage = 150 };
        /// <summary>
        /// UUID to busy flag. An entry is set true when a job is queued or started and set false in
        /// DoBatchJobForItem's finally block. Any true value blocks Start and parameter-driven
        /// reloads.
        /// </summary>
        readonly Dictionary<string, bool> runningTable = new Dictionary<string, bool>();
        /// <summary>
        /// True from the start of DoBatchJobForAll until the continuation on the aggregate task
        /// resets it. It also controls the navigation lock and the progress section.
        /// </summary>
        public bool IsRunning { get; private set; } = false;

        /// <summary>
        /// Start is disabled when a full run is active, when CanRunAll returns false, or when any
        /// single item is still busy. A lone Retry in progress therefore also blocks Start.
        /// </summary>
        private bool CheckDisabledAll()
        {
            var canRunAllBool = CanRunAll?.Invoke() ?? true;
            var disabled = IsRunning || !canRunAllBool || runningTable.ContainsValue(true);
            return disabled;
        }

        /// <summary>
        /// An unknown UUID, or one whose entry is false, leaves the Retry button enabled.
        /// </summary>
        private bool disableButton(string key)
        {
            return runningTable.TryGetValue(key, out var value) && value;
        }

        // Per-device cancellation sources so individual devices can be cancelled
        private readonly ConcurrentDictionary<string, CancellationTokenSource> perDeviceCts = new();

        /// <summary>
        /// Passes the current snapshot so GetDataFunc can build the new list from the old one. A
        /// null snapshot throws instead of calling the delegate.
        /// </summary>
        protected override async Task<ValueList<ResultModel>> GetDataBackgroundAsync(CancellationToken cancellationToken)
        {
            ValueList<ResultModel> previousData = GetDataSnapshot();
            ArgumentNullException.ThrowIfNull(previousData, nameof(previousData));
            return await GetDataFunc(previousData, cancellationToken);
        }

        /// <summary>
        /// While any job runs, this returns without calling the base, so whatever the base does on
        /// a parameter change waits. It resumes on the next parameter set after every job has
        /// finished.
        /// </summary>
        protected override Task OnParametersSetAsync()
        {
            if (IsRunning || runningTable.ContainsValue(true))
            {
                return Task.CompletedTask;
            }
            return base.OnParametersSetAsync();
        }

        /// <summary>
        /// Sets the fetcher's default value to an empty list before handing the options to the
        /// base.
        /// </summary>
        protected override Task<DataFetcherOptions> SetDataFetcherOptionsAsync(DataFetcherOptions options)
        {
            options.DefaultValue = new ValueList<ResultModel>();
            return base.SetDataFetcherOptionsAsync(options);
        }
        /// <summary>
        /// Replaced with a Task.WhenAll over the jobs on each full run. It starts completed so that
        /// awaiting it before any run returns at once.
        /// </summary>
        Task aggregateTask = Task.CompletedTask;


        /// <summary>
        /// Runs every item. The OnStartAllAsync hook, then a state reset on every item, then a
        /// queuing loop gated by a semaphore, then a wait for all jobs, then OnFinishAllAsync. With
        /// a limit of 4 and 10 items, the first 4 start immediately, and each later item starts
        /// only after an earlier one releases its slot.
        /// </summary>
        protected async Task DoBatchJobForAll()
        {
            IsRunning = true;
            if (OnStartAllAsync is not null)
            {
                await OnStartAllAsync();
            }

            var semaphore = new SemaphoreSlim(this.CEGlobalState.ConcurrentRemoteTasks);

            //so that we can show the loading in the UI
            await Task.Delay(1);

            // The same list instance is reset below and rendered by the grid, so the status
            // changes show without a new fetch.
            var data = this.GetDataSnapshot() ?? throw new ArgumentNullException("data");

            // Clears each item's state from earlier runs. Marking every item busy up front
            // disables each Retry button and the Start button before any job starts.
            foreach (var item in data)
            {
                item.BatchJobStatus = BatchJobStatus.Pending;
                item.BackgroundProgressDTOs = new();
                item.StartedAt = null;
                item.CompletedAt = null;
                item.RetryCount = 0;
                runningTable[item.UUID] = true;
            }

            // Fire-and-forget re-render so the grid shows all items as Pending while the loop
            // below waits for slots.
            _ = InvokeAsync(StateHasChanged);

            // A concurrent bag because tasks are added from inside the delegate started on the
            // custom scheduler.
            var tasks = new ConcurrentBag<Task>();

            // Built with the smaller of the configured limit and the item count; for example, a
            // limit of 8 with 3 items gives 3.
            CustomTaskScheduler taskScheduler = new CustomTaskScheduler(Math.Min(this.CEGlobalState.ConcurrentRemoteTasks, data.Count));

            // Unwrap makes this await wait for the whole async queuing loop, not only for the
            // outer start. Because the loop blocks on the semaphore, that happens once the last
            // item has been started, and aggregateTask has been assigned by then.
            await new TaskFactory(
                this.LifetimeCancellationToken,
                TaskCreationOptions.None,
                TaskContinuationOptions.None,
                taskScheduler)
                .StartNew(async () =>
                {
                    foreach (var item in data)
                    {
                        // Waits for a free slot. If the component's lifetime token is cancelled,
                        // this throws out of DoBatchJobForAll and no further items are queued.
                        await semaphore.WaitAsync(LifetimeCancellationToken);
                        var task = DoBatchJobForItem(item);
                        // The slot is released in a continuation whatever the job's outcome.
                        // DoBatchJobForItem also catches its own exceptions, so the task itself
                        // ends without a fault.
                        task.ContinueWith(t => semaphore.Release());
                        tasks.Add(task);
                    }
                    // All tasks are in the bag at this point, because the loop has finished.
                    aggregateTask = Task.WhenAll(tasks);
                    // Clears IsRunning, refetches through GetDataFunc and re-renders. Nothing
                    // awaits this continuation, so its work is not ordered against the
                    // OnFinishAllAsync call below.
                    aggregateTask.ContinueWith(async t => {
                        IsRunning = false;
                        await ManualRefreshDataAsync();
                        await InvokeAsync(StateHasChanged);
                    });
                }).Unwrap();

            // Waits for every item's job to end, in any outcome, before the finish hook runs.
            await aggregateTask;

            if (OnFinishAllAsync is not null)
            {
                await OnFinishAllAsync();
            }
        }

        /// <summary>
        /// Runs one item's job. It is used by the full run and by the Retry button; Retry calls it
        /// directly, outside the semaphore limit. A fresh token source is registered under the
        /// item's UUID so CancelDevice can reach it. The finally block always clears the busy flag
        /// and disposes that source.
        /// </summary>
        protected async Task DoBatchJobForItem(ResultModel item)
        {
            var cts = new CancellationTokenSource();
            runningTable[item.UUID] = true;
            perDeviceCts[item.UUID] = cts;

            try
            {
                // Each progress report replaces the item's progress object and queues a re-render
                // without awaiting it, then reports completion at once.
                var progress = new Func<BackgroundProgressDTOs, Task>(it =>
                {
                    item.BackgroundProgressDTOs = it;
                    InvokeAsync(StateHasChanged);
                    return Task.CompletedTask;
                });

                // StartedAt is set here and CompletedAt in finally, so FormatElapsed measures this
                // attempt only.
                item.BatchJobStatus = BatchJobStatus.Running;
                item.StartedAt = DateTimeOffset.UtcNow;
                item.CompletedAt = null;
                _ = InvokeAsync(StateHasChanged);

                // pass the per-device token to the job function
                await DoBatchJobFuncSingle(item, progress, cts.Token);
                // Reached only when the job returns without throwing.
                item.BatchJobStatus = BatchJobStatus.Completed;

            }
            catch (OperationCanceledException)
            {
                item.BatchJobStatus = BatchJobStatus.Cancelled;
                // Aborted: one unfinished task carrying the message, no steps.
                item.BackgroundProgressDTOs = new BackgroundProgressDTOs
                {
                    BackgroundProgresses = [new BackgroundTaskProgressDTO { IsCompleted = false, Message = "Cancelled.", Progress = 0 }],
                    TotalSteps = 0
                };
                _logger.LogInformation("Cancelled by user for {UUID}", item.UUID);
            }
            catch (Exception ex)
            {
                item.BatchJobStatus = BatchJobStatus.Error;
                item.Exception = ex;
                // Aborted: one unfinished task carrying the message, no steps.
                item.BackgroundProgressDTOs = new BackgroundProgressDTOs
                {
                    BackgroundProgresses = [new BackgroundTaskProgressDTO { IsCompleted = false, Message = "Erred.", Progress = 0 }],
                    TotalSteps = 0
                };
                _logger.LogError(ex, "Batch job failed for {UUID}", item.UUID);
            }
            finally
            {
                // Runs after success, cancellation or error, so the item always gets an end time
                // and its busy flag cleared.
                item.CompletedAt = DateTimeOffset.UtcNow;
                runningTable[item.UUID] = false;
                _ = InvokeAsync(StateHasChanged);
                // The source is removed before it is disposed. A Cancel click that fetched it just
                // before this point can still hit the disposed source, and CancelDevice ignores
                // the exception that raises.
                if (perDeviceCts.TryRemove(item.UUID, out var disposable))
                {
                    disposable.Dispose();
                }
            }
        }

        /// <summary>
        /// Pending and Cancelled share the warning color. None and any other value fall through to
        /// neutral.
        /// </summary>
        private Color GetStatusColor(BatchJobStatus status)
        {
            return status switch
            {
                BatchJobStatus.Pending => Color.Warning,
                BatchJobStatus.Completed => Color.Success,
                BatchJobStatus.Error => Color.Error,
                BatchJobStatus.Running => Color.Accent,
                BatchJobStatus.Cancelled => Color.Warning,
                _ => Color.Neutral
            };
        }
        /// <summary>
        /// Under a minute gives tenths of a second, for example 12.34 seconds gives "12.3s".
        /// Otherwise it gives whole minutes and leftover seconds, for example 125.4 seconds gives
        /// "2m 5s". An item that never started gives an empty string.
        /// </summary>
        private static string FormatElapsed(ResultModel item)
        {
            if (item.StartedAt is null) return string.Empty;

            var end = item.CompletedAt ?? DateTimeOffset.UtcNow;
            // Finished items give a final duration; running ones are measured against UtcNow.
            var elapsed = end - item.StartedAt.Value;

            if (elapsed.TotalSeconds < 60)
                return $"{elapsed.TotalSeconds:F1}s";

            return $"{(int)elapsed.TotalMinutes}m {elapsed.Seconds}s";
        }

        /// <summary>
        /// Only signals the token; the job must observe it and throw for the item to become
        /// Cancelled. An item with no registered source is left untouched.
        /// </summary>
        private void CancelDevice(ResultModel item)
        {
            if (perDeviceCts.TryGetValue(item.UUID, out var cts))
            {
                try
                {
                    cts.Cancel();
                    _logger.LogInformation("Cancelled by user for {UUID}", item.UUID);
                }
                catch (ObjectDisposedException)
                {
                    // ignore race with cleanup
                }
            }
            // Don’t remove here; the running method cleans up in finally.
        }

        /// <summary>
        /// Both checks are needed: the status alone can say Running after the token source has
        /// already been removed in finally.
        /// </summary>
        private bool CanCancelDevice(ResultModel item)
        {
            return item.BatchJobStatus == BatchJobStatus.Running && perDeviceCts.ContainsKey(item.UUID);
        }

        /// <summary>
        /// Cancelled and Error items count as done here. For example, 7 ended items out of 9 gives
        /// 700 / 9 = 77 by integer division.
        /// </summary>
        private int OverallPercent()
        {
            var items = GetDataSnapshot();
            if (items is null || items.Count == 0) return 0;
            var done = items.Count(x =>
                x.BatchJobStatus is BatchJobStatus.Completed or BatchJobStatus.Error or BatchJobStatus.Cancelled);
            return done * 100 / items.Count;
        }



        /// <summary>
        /// Shown only for in-app navigation while the lock is rendered. Declining the confirmation
        /// dialog keeps the user on the page.
        /// </summary>
        private async Task OnBeforeInternalNavigation(LocationChangingContext locationChangingContext)
        {
            var dialog = await DialogService.ShowConfirmationAsync("Are you sure you want to navigate away? \n Leaving may cause errors during processing", "Yes", "No");
            var result = await dialog.Result;

            if (result.Cancelled)
            {
                locationChangingContext.PreventNavigation();
            }
        }

        /// <summary>
        /// Renders from one data snapshot. Counts are computed once and shared by the toolbar
        /// badges and the progress label, so both agree within a render.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            var items = GetDataSnapshot();
            var runAllDisabled = CheckDisabledAll();
            var overallPercent = OverallPercent();
            var totalCount = items?.Count ?? 0;
            var pendingCount = items?.Count(x => x.BatchJobStatus == BatchJobStatus.Pending) ?? 0;
            var runningCount = items?.Count(x => x.BatchJobStatus == BatchJobStatus.Running) ?? 0;
            var doneCount = items?.Count(x => x.BatchJobStatus == BatchJobStatus.Completed) ?? 0;
            var errorCount = items?.Count(x => x.BatchJobStatus == BatchJobStatus.Error) ?? 0;

            // A null snapshot or an empty UUIDs array shows the fallback label instead of the
            // toolbar and grid.
            if (items is not null && UUIDs.Any())
            {
                builder.OpenComponent<FluentToolbar>(0);
                builder.AddAttribute(1, "ChildContent", (RenderFragment)(toolbar =>
                {
                    toolbar.OpenComponent<FluentSecureButton>(2);
                    toolbar.AddComponentParameter(3, "Disabled", runAllDisabled);
                    toolbar.AddComponentParameter(4, "Policy", Policy);
                    toolbar.AddComponentParameter(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, DoBatchJobForAll));
                    toolbar.AddComponentParameter(6, "IconStart", (Icon)new Icons.Regular.Size16.Play());
                    toolbar.AddAttribute(7, "ChildContent", (RenderFragment)(content => content.AddContent(8, "Start")));
                    toolbar.CloseComponent();

                    AddSpacer(toolbar, 10);

                    // The "Ready" badge counts items whose status is None, which means items that
                    // have never been run. It is rendered only while at least one such item
                    // exists.
                    if (items.Any(x => x.BatchJobStatus == BatchJobStatus.None))
                    {
                        toolbar.OpenComponent<FluentCounterBadge>(12);
                        toolbar.AddComponentParameter(13, "Count", (int?)items.Count(x => x.BatchJobStatus == BatchJobStatus.None));
                        toolbar.AddComponentParameter(14, "Appearance", (Appearance?)Appearance.Accent);
                        toolbar.AddComponentParameter(15, "ShowWhen", new Func<int?, bool>(x => x.GetValueOrDefault() > 0));
                        toolbar.AddAttribute(16, "ChildContent", StatusIconLabel<Icons.Regular.Size24.Alert>("Ready", Color.Neutral));
                        toolbar.CloseComponent();
                    }

                    // Each spacer uses two sequence numbers, its own and the next one, which is
                    // why the sequence numbers jump between badges.
                    AddSpacer(toolbar, 23);

                    // The Pending badge has no ShowWhen, unlike the Ready and Faulted badges,
                    // which hide at zero. Cancelled items have no badge of their own.
                    toolbar.OpenComponent<FluentCounterBadge>(26);
                    toolbar.AddComponentParameter(27, "Count", (int?)pendingCount);
                    toolbar.AddComponentParameter(28, "Appearance", (Appearance?)Appearance.Accent);
                    toolbar.AddAttribute(29, "ChildContent", StatusIconLabel<Icons.Regular.Size24.Hourglass>("Pending", Color.Neutral));
                    toolbar.CloseComponent();

                    AddSpacer(toolbar, 37);

                    toolbar.OpenComponent<FluentCounterBadge>(40);
                    toolbar.AddComponentParameter(41, "Count", (int?)runningCount);
                    toolbar.AddComponentParameter(42, "Appearance", (Appearance?)Appearance.Accent);
                    toolbar.AddAttribute(43, "ChildContent", StatusIconLabel<Icons.Regular.Size24.Play>("Running", Color.Neutral));
                    toolbar.CloseComponent();

                    AddSpacer(toolbar, 51);

                    toolbar.OpenComponent<FluentCounterBadge>(54);
                    toolbar.AddComponentParameter(55, "Count", (int?)doneCount);
                    toolbar.AddComponentParameter(56, "Color", (Color?)Color.Fill);
                    toolbar.AddComponentParameter(57, "BackgroundColor", (Color?)Color.Success);
                    toolbar.AddAttribute(58, "ChildContent", StatusIconLabel<Icons.Regular.Size24.Checkmark>("Finished", Color.Success));
                    toolbar.CloseComponent();

                    AddSpacer(toolbar, 66);

                    // The error count includes only items in Error; cancelled ones are not counted
                    // here.
                    toolbar.OpenComponent<FluentCounterBadge>(69);
                    toolbar.AddComponentParameter(70, "Count", (int?)errorCount);
                    toolbar.AddComponentParameter(71, "Color", (Color?)Color.Fill);
                    toolbar.AddComponentParameter(72, "BackgroundColor", (Color?)Color.Error);
                    toolbar.AddComponentParameter(73, "ShowWhen", new Func<int?, bool>(x => x.GetValueOrDefault() > 0));
                    toolbar.AddAttribute(74, "ChildContent", StatusIconLabel<Icons.Regular.Size24.ErrorCircle>("Faulted", Color.Warning));
                    toolbar.CloseComponent();
                }));
                builder.CloseComponent();

                // Stays visible after a run ends whenever some items have ended. For example, 10
                // items with 6 Completed and 2 Error show 80 on the bar and the label "6 / 10
                // completed — 2 failed".
                if (IsRunning || overallPercent > 0)
                {
                    builder.OpenComponent<FluentStack>(81);
                    builder.AddComponentParameter(82, "Orientation", Orientation.Vertical);
                    builder.AddComponentParameter(83, "VerticalGap", (int?)2);
                    builder.AddComponentParameter(84, "Style", "margin: 4px 0;");
                    builder.AddAttribute(85, "ChildContent", (RenderFragment)(stack =>
                    {
                        stack.OpenComponent<FluentProgress>(86);
                        stack.AddComponentParameter(87, "Min", (int?)0);
                        stack.AddComponentParameter(88, "Max", (int?)100);
                        stack.AddComponentParameter(89, "Value", (int?)overallPercent);
                        stack.AddComponentParameter(90, "Style", "width:100%;");
                        stack.CloseComponent();

                        stack.OpenComponent<FluentLabel>(92);
                        stack.AddComponentParameter(93, "Style", "font-size:x-small;");
                        stack.AddAttribute(94, "ChildContent", (RenderFragment)(label =>
                        {
                            label.AddContent(95, doneCount);
                            label.AddContent(96, " / ");
                            label.AddContent(97, totalCount);
                            label.AddContent(98, " completed");
                            if (errorCount > 0)
                            {
                                label.OpenElement(99, "span");
                                label.AddAttribute(100, "style", "color:var(--error);");
                                label.AddMarkupContent(101, "&nbsp;— ");
                                label.AddContent(102, errorCount);
                                label.AddContent(103, " failed");
                                label.CloseElement();
                            }
                            if (runningCount > 0)
                            {
                                label.OpenElement(104, "span");
                                label.AddMarkupContent(105, "&nbsp;— ");
                                label.AddContent(106, runningCount);
                                label.AddContent(107, " in progress");
                                label.CloseElement();
                            }
                        }));
                        stack.CloseComponent();
                    }));
                    builder.CloseComponent();
                }

                // Guards the page only while a full run is active; a single Retry does not set
                // IsRunning. External navigation gets the browser confirmation, and in-app
                // navigation gets the dialog.
                if (IsRunning)
                {
                    builder.OpenComponent<NavigationLock>(108);
                    builder.AddComponentParameter(109, "ConfirmExternalNavigation", true);
                    builder.AddComponentParameter(110, "OnBeforeInternalNavigation", EventCallback.Factory.Create<LocationChangingContext>(this, OnBeforeInternalNavigation));
                    builder.CloseComponent();
                }

                builder.OpenComponent<FluentGrid>(111);
                builder.AddAttribute(112, "ChildContent", (RenderFragment)(grid =>
                {
                    grid.OpenComponent<FluentGridItem>(113);
                    grid.AddComponentParameter(114, "xs", (int?)12);
                    grid.AddAttribute(115, "ChildContent", (RenderFragment)(gridItem =>
                    {
                        gridItem.OpenElement(116, "div");
                        gridItem.AddAttribute(117, "class", "widegrid");
                        gridItem.AddAttribute(118, "style", "width: 100%; overflow-x: scroll;");
                        gridItem.OpenComponent<FluentDataGrid<ResultModel>>(119);
                        gridItem.AddComponentParameter(120, "Loading", IsLoading);
                        // The grid is given the same list instance the jobs mutate, so the
                        // re-renders they trigger show the new status values.
                        gridItem.AddComponentParameter(121, "Items", items.AsQueryable());
                        gridItem.AddComponentParameter(122, "Pagination", pagination);
                        gridItem.AddComponentParameter(123, "Style", "min-height: 150px;");
                        gridItem.AddComponentParameter(124, "ResizableColumns", true);
                        gridItem.AddAttribute(125, "ChildContent", (RenderFragment)(columns => BuildColumns(columns, items)));
                        gridItem.CloseComponent();
                        gridItem.CloseElement();
                    }));
                    grid.CloseComponent();
                }));
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<FluentLabel>(213);
                builder.AddAttribute(214, "ChildContent", (RenderFragment)(label => label.AddContent(215, "There are no devices to publish to.")));
                builder.CloseComponent();
            }
            // Rendered in both branches, after the grid or after the fallback label.
            builder.AddContent(216, InputPreview);
        }

        /// <summary>
        /// Builds the columns in a fixed order: the caller's name column, any extra columns from
        /// MiscColumns, then Status, Elapsed, an optional Retries column, Progress and the actions.
        /// </summary>
        private void BuildColumns(RenderTreeBuilder columns, ValueList<ResultModel> items)
        {
            columns.OpenComponent<TemplateColumn<ResultModel>>(126);
            columns.AddComponentParameter(127, "Sortable", (bool?)true);
            columns.AddComponentParameter(128, "SortBy", GridSortFunc);
            columns.AddComponentParameter(129, "IsDefaultSortColumn", true);
            columns.AddComponentParameter(130, "Title", Title);
            // The caller's name template is the default sort column, ordered by the GridSortFunc
            // parameter.
            columns.AddAttribute(131, "ChildContent", (RenderFragment<ResultModel>)(context => cell => cell.AddContent(132, NameColumn(context))));
            columns.CloseComponent();

            if (MiscColumns != null)
            {
                columns.AddContent(133, MiscColumns);
            }

            columns.OpenComponent<TemplateColumn<ResultModel>>(134);
            columns.AddComponentParameter(135, "Sortable", (bool?)true);
            columns.AddComponentParameter(136, "Width", "100px");
            // Sorting follows the enum's numeric order, not the alphabetical order of the status
            // names.
            columns.AddComponentParameter(137, "SortBy", GridSort<ResultModel>.ByAscending(d => d.BatchJobStatus));
            columns.AddComponentParameter(138, "Title", "Status");
            columns.AddAttribute(139, "ChildContent", (RenderFragment<ResultModel>)(context => cell =>
            {
                cell.OpenComponent<FluentLabel>(140);
                cell.AddComponentParameter(141, "Color", (Color?)GetStatusColor(context.BatchJobStatus));
                cell.AddAttribute(142, "ChildContent", (RenderFragment)(label => label.AddContent(143, context.BatchJobStatus)));
                cell.CloseComponent();
            }));
            columns.CloseComponent();

            columns.OpenComponent<TemplateColumn<ResultModel>>(145);
            columns.AddComponentParameter(146, "Sortable", (bool?)true);
            columns.AddComponentParameter(147, "Width", "70px");
            // Items that never started have a null StartedAt and sort together.
            columns.AddComponentParameter(148, "SortBy", GridSort<ResultModel>.ByAscending(d => d.StartedAt));
            columns.AddComponentParameter(149, "Title", "Elapsed");
            columns.AddAttribute(150, "ChildContent", (RenderFragment<ResultModel>)(context => cell =>
            {
                cell.OpenComponent<FluentLabel>(151);
                cell.AddComponentParameter(152, "Style", "font-size:x-small;");
                cell.AddAttribute(153, "ChildContent", (RenderFragment)(label => label.AddContent(154, FormatElapsed(context))));
                cell.CloseComponent();
            }));
            columns.CloseComponent();

            // The column appears only when at least one item has RetryCount above zero; within it,
            // zero counts show as blank.
            if (items.Any(x => x.RetryCount > 0))
            {
                columns.OpenComponent<TemplateColumn<ResultModel>>(155);
                columns.AddComponentParameter(156, "Sortable", (bool?)true);
                columns.AddComponentParameter(157, "Width", "60px");
                columns.AddComponentParameter(158, "SortBy", GridSort<ResultModel>.ByDescending(d => d.RetryCount));
                columns.AddComponentParameter(159, "Title", "Retries");
                columns.AddAttribute(160, "ChildContent", (RenderFragment<ResultModel>)(context => cell =>
                {
                    cell.OpenComponent<FluentLabel>(161);
                    cell.AddComponentParameter(162, "Color", (Color?)(context.RetryCount > 0 ? Color.Warning : Color.Neutral));
                    cell.AddComponentParameter(163, "Style", "font-size:x-small;");
                    cell.AddAttribute(164, "ChildContent", (RenderFragment)(label => label.AddContent(165, context.RetryCount > 0 ? context.RetryCount.ToString() : string.Empty)));
                    cell.CloseComponent();
                }));
                columns.CloseComponent();
            }

            columns.OpenComponent<TemplateColumn<ResultModel>>(166);
            columns.AddComponentParameter(167, "Sortable", (bool?)true);
            columns.AddComponentParameter(168, "SortBy", GridSort<ResultModel>.ByAscending(d => d.BatchJobStatus));
            columns.AddComponentParameter(169, "Title", "Progress");
            columns.AddAttribute(170, "ChildContent", (RenderFragment<ResultModel>)(context => cell =>
            {
                cell.OpenComponent<TaskLoadingMessageBar>(171);
                // The message bar receives both the item's BatchJobTask and the progress object
                // that DoBatchJobForItem replaces on each report or failure.
                cell.AddComponentParameter(172, "RemoteTask", context.BatchJobTask);
                cell.AddComponentParameter(173, "BackgroundProgressDTOs", context.BackgroundProgressDTOs);
                cell.AddAttribute(174, "ErrorMessage", (RenderFragment)(error =>
                {
                    error.OpenComponent<FluentStack>(175);
                    error.AddComponentParameter(176, "Orientation", Orientation.Vertical);
                    error.AddComponentParameter(177, "VerticalGap", (int?)2);
                    error.AddAttribute(178, "ChildContent", (RenderFragment)(stack =>
                    {
                        stack.OpenElement(179, "a");
                        stack.AddAttribute(180, "target", "_blank");
                        stack.AddAttribute(181, "href", EliteNavigationService.GetAreaList("Logs"));
                        stack.AddContent(182, "Task Failed - see logs");
                        stack.CloseElement();
                        // The exception text is set only by DoBatchJobForItem's general catch
                        // branch. It is shown only when that text is non-empty.
                        if (!string.IsNullOrEmpty(context.Exception?.Message))
                        {
                            stack.OpenElement(183, "span");
                            stack.AddAttribute(184, "style", "font-size:x-small; word-break:break-word;");
                            stack.AddContent(185, context.Exception.Message);
                            stack.CloseElement();
                        }
                    }));
                    error.CloseComponent();
                }));
                cell.AddAttribute(186, "InfoMessage", (RenderFragment)(info =>
                {
                    info.OpenComponent<FluentLabel>(187);
                    info.AddAttribute(188, "ChildContent", (RenderFragment)(label => label.AddContent(189, "Running...")));
                    info.CloseComponent();
                }));
                cell.AddAttribute(190, "SuccessMessage", (RenderFragment)(success =>
                {
                    success.OpenComponent<FluentLabel>(191);
                    success.AddAttribute(192, "ChildContent", (RenderFragment)(label => label.AddContent(193, "Task Successful!")));
                    success.CloseComponent();
                }));
                cell.CloseComponent();
            }));
            columns.CloseComponent();

            columns.OpenComponent<TemplateColumn<ResultModel>>(195);
            columns.AddAttribute(196, "ChildContent", (RenderFragment<ResultModel>)(context => cell =>
            {
                cell.OpenComponent<FluentButton>(197);
                // Enabled only while CanCancelDevice holds, which means the item is Running and
                // its token source is still registered.
                cell.AddComponentParameter(198, "Disabled", !CanCancelDevice(context));
                cell.AddComponentParameter(199, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CancelDevice(context)));
                cell.AddComponentParameter(200, "IconStart", (Icon)new Icons.Regular.Size16.Dismiss());
                cell.AddComponentParameter(201, "Appearance", (Appearance?)Appearance.Outline);
                cell.AddComponentParameter(202, "Title", "Cancel");
                cell.AddAttribute(203, "ChildContent", (RenderFragment)(content => content.AddContent(204, "Cancel")));
                cell.CloseComponent();

                cell.OpenComponent<FluentSecureButton>(206);
                // Disabled while this item's busy flag is true, including every still-queued item
                // during a full run. This button checks the fixed policy string below, not the
                // Policy parameter that the Start button uses.
                cell.AddComponentParameter(207, "Disabled", disableButton(context.UUID));
                cell.AddComponentParameter(208, "Policy", "Publish designs to devices");
                // Starts the job directly. It does not reset the item's exception or retry count
                // and does not set IsRunning.
                cell.AddComponentParameter(209, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DoBatchJobForItem(context)));
                cell.AddComponentParameter(210, "IconStart", (Icon)new Icons.Regular.Size16.ArrowClockwise());
                cell.AddAttribute(211, "ChildContent", (RenderFragment)(content => content.AddContent(212, "Retry")));
                cell.CloseComponent();
            }));
            columns.CloseComponent();
        }

        /// <summary>
        /// The caller passes a sequence number and leaves the next one free for the Width
        /// parameter.
        /// </summary>
        private static void AddSpacer(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenComponent<FluentSpacer>(sequence);
            builder.AddComponentParameter(sequence + 1, "Width", (int?)25);
            builder.CloseComponent();
        }

        /// <summary>
        /// The fragment restarts its sequence numbers at 0, which is allowed because each
        /// RenderFragment has its own sequence range. A new icon instance is created on each
        /// render.
        /// </summary>
        private static RenderFragment StatusIconLabel<TIcon>(string title, Color color) where TIcon : Icon, new()
        {
            return label =>
            {
                label.OpenComponent<FluentLabel>(0);
                label.AddAttribute(1, "ChildContent", (RenderFragment)(content =>
                {
                    content.OpenComponent<FluentIcon<TIcon>>(0);
                    content.AddComponentParameter(1, "Title", title);
                    content.AddComponentParameter(2, "Value", new TIcon());
                    content.AddComponentParameter(3, "Color", (Color?)color);
                    content.CloseComponent();
                }));
                label.CloseComponent();
            };
        }
    }
}
