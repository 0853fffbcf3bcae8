/*
 * Runs a Blazor page that publishes one design collection to a chosen set of devices and tracks
 * each device's result. When parameters are set, it loads the collection and its design. The data
 * fetcher then builds one row per targeted device and splits the rows by whether the device
 * resolution matches the collection's, giving a normal section and a forced section. A publish or
 * retry click marks rows Pending and starts a background run that publishes them concurrently up
 * to a global limit, writing status and progress into each row in place and re-rendering as
 * reports arrive. When a run's publishes all end, the section's running flag is cleared and the
 * data is refetched; the refetch carries each row's status, error and task over by device UUID.
 */
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Runtime.CompilerServices;
using ZenroRo.Core.Tools.BackgroundProgress;
using ZenroRo.Core.Tools.Collections;
using ZenroRo.Core.Tools.Tasks;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;
using ZenroRo.Elite.TotalClient.Abstractions.DeviceV2;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using ZenroRo.Elite.TotalClient.Abstractions.RemoteServicesV2;
using ZenroRo.FluentUI.Common;
using ZALNOTOR.UI.Components.Components.Common;
using ZALNOTOR.UI.Components.Components.Controls;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;
using Icons = Microsoft.FluentUI.AspNetCore.Components.Icons;

namespace ZALNOTOR.UI.Components.Components.Collections;

/// <summary>
/// Rows are mutable model instances held in the fetcher's snapshot. Publish tasks write status and
/// progress into those same instances, so a StateHasChanged call shows a change without a refetch.
/// </summary>
public class CollectionPublishResults : DataFetcherComponent<ValueList<CollectionPublishResults.DesignPublishResultsModel>>
{
    /// <summary>
    /// A row is None until a run picks it, Pending while it waits for a concurrency slot, and
    /// Running once its publish starts, then Completed or Error. Sorting the grid by status uses
    /// this declaration order.
    /// </summary>
    public enum DesignPublishStatus
    {
        None,
        Pending,
        Running,
        Completed,
        Error,
    }

    /// <summary>
    /// One grid row per device. The identity fields are init-only, while status, design, exception,
    /// task, progress and FittingResolution are settable because publishes and refetches update the
    /// row in place.
    /// </summary>
    public record DesignPublishResultsModel
    {
        public DesignPublishResultsModel(string deviceName, string deviceCode, DesignCollectionMiniDTOV2 design, string deviceUUID, bool resolutionMatch)
        {
            DeviceName = deviceName;
            DeviceCode = deviceCode;
            Design = design;
            DeviceUUID = deviceUUID;
            // resolutionMatch is the equality test of the device resolution against the
            // collection's resolution, and it decides which of the two sections shows the row.
            FittingResolution = resolutionMatch;
        }

        public DesignPublishStatus DesignPublishStatus { get; set; } = DesignPublishStatus.None;
        public string DeviceName { get; init; } = string.Empty;
        public string DeviceCode { get; init; } = string.Empty;
        public DesignCollectionMiniDTOV2 Design { get; set; }
        public string DeviceUUID { get; init; } = string.Empty;
        public Exception? Exception { get; set; }
        /// <summary>
        /// Holds the task of the remote publish call; the Progress column passes it to the loading
        /// message bar, and GetDataBackgroundAsync copies it onto rebuilt rows.
        /// </summary>
        public Task? PublishTask { get; set; }

        /// <summary>
        /// Holds the latest progress report from the remote publish; it is reset to a new empty
        /// instance when the row is marked Pending.
        /// </summary>
        public BackgroundProgressDTOs? BackgroundProgressDTOs;

        public bool FittingResolution { get; set; }
    }

    /// <summary>
    /// A single pagination state of 150 rows per page, handed to each results grid.
    /// </summary>
    readonly PaginationState pagination = new()
    {
        ItemsPerPage = 150
    };

    /// <summary>
    /// Starts completed, so awaiting it before any run returns at once; each run replaces it with a
    /// WhenAll over that run's publish tasks.
    /// </summary>
    Task aggregateTask = Task.CompletedTask;

    /// <summary>
    /// Running flags for the matching section and the forced section. Each one disables its
    /// section's buttons and turns on its navigation lock, and GetRunningSetter picks which flag a
    /// run updates.
    /// </summary>
    bool isRunning;
    bool isWrongRunning;

    [Inject]
    private CEGlobalState CEGlobalState { get; set; }

    [Inject]
    private IRemoteServiceV2 RemoteService { get; set; }

    [Inject]
    public IDesignCollectionServiceV2 DesignCollectionServiceV2 { get; set; }

    [Inject]
    public IDesignCollectionEditorServiceV2 DesignCollectionEditorServiceV2 { get; set; }

    [Inject]
    private IDeviceServiceV2 DeviceService { get; set; }

    [Inject]
    private IEliteNavigationService EliteNavigationService { get; set; }

    [Inject]
    private IDialogService DialogService { get; set; }

    [Parameter]
    public required string DesignCollectionUUID { get; set; }

    [Parameter]
    public required string[] DeviceUUIDs { get; set; }

    /// <summary>
    /// Both are loaded in OnParametersSetAsync. The collection's resolution decides each row's
    /// section, and its name and code label the preview.
    /// </summary>
    DesignCollectionDTOV2 DesignCollectionDTOV2 { get; set; } = null!;
    DesignDTOV2 DesignDTOV2 { get; set; } = null!;

    /// <summary>
    /// The collection and design are loaded on every parameter change, before the base handler
    /// runs; GetDataBackgroundAsync reads the collection's resolution for every row.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        DesignCollectionDTOV2 = await DesignCollectionServiceV2.GetDesignCollectionAsync(DesignCollectionUUID);
        DesignDTOV2 = await DesignCollectionEditorServiceV2.GetDesignAsync(DesignCollectionUUID);


        await base.OnParametersSetAsync();
    }

    /// <summary>
    /// Rebuilds one row per device whose UUID is in DeviceUUIDs; devices not in the list are
    /// dropped. A row's status, exception and publish task come from the previous snapshot with the
    /// same UUID, so a refetch keeps in-flight and finished results. A device whose current
    /// collection is already this one is shown as Completed unless its publish is still pending or running.
    /// </summary>
    protected override async Task<ValueList<DesignPublishResultsModel>?> GetDataBackgroundAsync(CancellationToken cancellationToken)
    {
        var previousDataValue = GetDataSnapshot();
        // A null snapshot throws here; SetDataFetcherOptionsAsync sets an empty list as the
        // default value.
        ArgumentNullException.ThrowIfNull(previousDataValue);

        // Devices are filtered to the DeviceUUIDs parameter. A UUID with no matching device yields
        // no row, and row order follows the order the device service returns.
        DeviceDTOV2[] targetedData = [.. (await DeviceService.GetDevicesAsync()).Where(x => DeviceUUIDs.Contains(x.DeviceUUID))];

        // Looking up an unseen UUID gives an empty sequence, so a new device gets the
        // FirstOrDefault defaults: status None, no exception and no task. If several previous rows
        // share a UUID, only the first is used.
        var dataLookup = previousDataValue.ToLookup(x => x.DeviceUUID);

        return targetedData.Select(d =>
        {
            var previous = dataLookup[d.DeviceUUID].FirstOrDefault();
            // Pending and Running rows are returned as the same object, refreshed with the
            // device's current design and resolution match.
            if (previous is { DesignPublishStatus: DesignPublishStatus.Pending or DesignPublishStatus.Running })
            {
                // An in-flight row keeps its instance so its publish keeps updating the shown row.
                previous.Design = d.DesignCollectionMiniDTOV2 ?? DesignCollectionMiniDTOV2.Default;
                // Because the match is recomputed here, a changed device resolution can move an
                // in-flight row to the other section.
                previous.FittingResolution = d.Resolution == DesignCollectionDTOV2.DesignCollectionResolution;
                return previous;
            }

            return new DesignPublishResultsModel(d.DeviceName, d.DeviceCode, d.DesignCollectionMiniDTOV2 ?? DesignCollectionMiniDTOV2.Default, d.DeviceUUID, d.Resolution == DesignCollectionDTOV2.DesignCollectionResolution)
            {
                DesignPublishStatus = DesignCollectionUUID == d.DesignCollectionUUID ? DesignPublishStatus.Completed : dataLookup[d.DeviceUUID].Select(x => x.DesignPublishStatus).FirstOrDefault(),
                Exception = dataLookup[d.DeviceUUID].Select(x => x.Exception).FirstOrDefault(),
                PublishTask = dataLookup[d.DeviceUUID].Select(x => x.PublishTask).FirstOrDefault()
            };
        }).ToArray();
    }

    protected override Task<DataFetcherOptions> SetDataFetcherOptionsAsync(DataFetcherOptions options)
    {
        // The default value is an empty list; GetDataBackgroundAsync and StartBackgroundWaitforAll
        // both throw on a null snapshot.
        options.DefaultValue = [];

        return base.SetDataFetcherOptionsAsync(options);
    }

    /// <summary>
    /// Retry entry point that publishes to the single given device. With a null UUID the filter
    /// array is empty, so no row is marked and the run ends with no publishes; it still clears the
    /// flag and refetches.
    /// </summary>
    Task PublishDesignToDevices(Func<bool, bool> setRunning, string? deviceUUID = null)
    {
        // The flag is raised synchronously before the run starts, so the next render disables the
        // section's buttons.
        setRunning(true);
        // The run is not awaited, and the click handler returns a completed task at once while the
        // run continues in the background.
        StartBackgroundWaitforAll(deviceUUID == null ? [] : [deviceUUID], setRunning).ConfigureAwait(false);
        InvokeAsync(StateHasChanged);

        return Task.CompletedTask;
    }

    /// <summary>
    /// Publish-all entry point; the UUID array comes from one section's rows as captured when the
    /// toolbar rendered.
    /// </summary>
    Task PublishDesignToDevices(string[] deviceUUIDs, Func<bool, bool> setRunning)
    {
        setRunning(true);
        StartBackgroundWaitforAll(deviceUUIDs, setRunning).ConfigureAwait(false);
        InvokeAsync(StateHasChanged);

        return Task.CompletedTask;
    }

    /// <summary>
    /// Marks the selected rows Pending, then starts each row's publish through a semaphore sized by
    /// CEGlobalState.ConcurrentRemoteTasks, so that number of remote publishes at most run at once.
    /// For example, with a limit of 3 and 5 rows, three publishes start; the fourth waits in
    /// WaitAsync until one finishes and its continuation releases a slot.
    /// </summary>
    private async Task StartBackgroundWaitforAll(string[] deviceUUID, Func<bool, bool> setRunning)
    {
        // Yields so the caller's synchronous part, including its render request, completes before
        // any row changes.
        await Task.Delay(1);

        var data = GetDataSnapshot();
        ArgumentNullException.ThrowIfNull(data);
        // Only rows whose UUID is in the given array are kept. They remain the same instances as
        // in the snapshot, so status changes show in the grid.
        data = data.Where(x => deviceUUID.Contains(x.DeviceUUID)).ToList();

        var semaphore = new SemaphoreSlim(CEGlobalState.ConcurrentRemoteTasks);

        foreach (var item in data)
        {
            // All rows are marked before any publish starts, so the Pending badge counts the whole
            // run at once. Each row also gets a new empty progress object, so a previous run's
            // progress is not shown.
            item.DesignPublishStatus = DesignPublishStatus.Pending;
            item.BackgroundProgressDTOs = new BackgroundProgressDTOs();
        }

        InvokeAsync(StateHasChanged);

        var tasks = new ConcurrentBag<Task>();
        // Scheduler width is the smaller of the concurrency limit and the full DeviceUUIDs count,
        // not the selected row count; for example, a limit of 4 with 10 devices gives 4.
        var scheduler = new CustomTaskScheduler(Math.Min(CEGlobalState.ConcurrentRemoteTasks, DeviceUUIDs.Length));

        // The outer loop runs on the custom scheduler, and both StartNew and the semaphore wait
        // use LifetimeCancellationToken.
        await new TaskFactory(LifetimeCancellationToken, TaskCreationOptions.None, TaskContinuationOptions.None, scheduler).StartNew(async () =>
        {
            foreach (var item in data)
            {
                // Waiting before each publish starts keeps the number in flight at or under the
                // semaphore count; a cancelled token throws out of the loop.
                await semaphore.WaitAsync(LifetimeCancellationToken);

                var t = PublishDesignToDevicesTASK(item);
                // The release runs on any outcome of the task, and PublishDesignToDevicesTASK
                // catches its own exceptions, so a failed publish still frees its slot.
                t.ContinueWith((t) => semaphore.Release());
                tasks.Add(t);
            }

            // Every publish of this run has started by the time WhenAll is taken, so aggregateTask
            // covers the whole run.
            aggregateTask = Task.WhenAll(tasks);

            // Once all publishes end, the caller's setter clears the section's flag, and the
            // refetch rebuilds the rows while carrying over status, exception and task by device
            // UUID.
            aggregateTask.ContinueWith(async (t) =>
            {
                setRunning(false);
                await ManualRefreshDataAsync();
            });
        });

        await aggregateTask;
    }

    /// <summary>
    /// Publishes one row and records the outcome on it: Running when the remote call starts, then
    /// Completed when its task finishes, or Error with the exception if anything throws,
    /// cancellation included. Exceptions stay on the row and are not rethrown, so the returned task
    /// completes normally either way.
    /// </summary>
    async Task PublishDesignToDevicesTASK(DesignPublishResultsModel item)
    {
        try
        {
            // MUST RENDER ONCE TO PREVENT BEING OUT OF ORDER
            await Task.Delay(1);
            item.DesignPublishStatus = DesignPublishStatus.Running;

            // The progress callback stores each report on the row and requests a render. The call
            // uses the service's default publish timeout and the component lifetime token.
            item.PublishTask = RemoteService.PublishDesignCollectionToDevicesAsync2(item.DeviceUUID, DesignCollectionUUID, (progress) =>
            {
                item.BackgroundProgressDTOs = progress;

                InvokeAsync(StateHasChanged);

                return Task.CompletedTask;
            }, RemoteServiceDefaults.PublishDesignCollectionToDevicesTimeout, LifetimeCancellationToken);

            await item.PublishTask;
            // Completed is set only after the remote task ends without throwing.
            item.DesignPublishStatus = DesignPublishStatus.Completed;
        }
        catch (Exception ex)
        {
            item.DesignPublishStatus = DesignPublishStatus.Error;
            item.Exception = ex;
        }
        finally
        {
            // A render is requested after every outcome, so the status badges and grid update.
            InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// None and any unlisted value fall through to Neutral.
    /// </summary>
    private Color GetStatusColor(DesignPublishStatus status)
    {
        return status switch
        {
            DesignPublishStatus.Pending => Color.Warning,
            DesignPublishStatus.Completed => Color.Success,
            DesignPublishStatus.Error => Color.Error,
            DesignPublishStatus.Running => Color.Accent,
            _ => Color.Neutral,
        };
    }

    /// <summary>
    /// Runs before in-app navigation while a section is running. A cancelled confirmation result
    /// keeps the user on the page; any other result lets navigation go ahead.
    /// </summary>
    private async Task OnBeforeInternalNavigation(LocationChangingContext locationChangingContext)
    {
        var result = await DialogService.ShowConfirmationAsync("Are you sure you want to navigate away? \n Leaving may cause errors during publishing", "Yes", "No");
        DialogResult dialogResult = await result.Result;
        if (dialogResult.Cancelled)
            locationChangingContext.PreventNavigation();
    }

    /// <summary>
    /// force selects the forced-section flag. The setter returns the value it assigned, and that
    /// return value is not read.
    /// </summary>
    private Func<bool, bool> GetRunningSetter(bool force)
        => force ? running => isWrongRunning = running : running => isRunning = running;

    /// <summary>
    /// Renders the matching rows first, then the collection preview, then the mismatched rows under
    /// a warning, all from one snapshot. Each section has its own toolbar, grid and navigation
    /// lock. Sequence numbers are fixed literals, and nested fragments restart from zero because
    /// each fragment uses its own builder.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var data = GetDataSnapshot();
        ValueList<DesignPublishResultsModel>? fitItems = null;
        ValueList<DesignPublishResultsModel>? wrongItems = null;
        if (data != null)
        {
            // Rows are split on every render, so a row whose FittingResolution changes on refetch
            // moves between sections.
            fitItems = data.Where(i => i.FittingResolution).ToList();
            wrongItems = data.Where(i => !i.FittingResolution).ToList();
        }

        // A section shows when data exists and any device UUID was passed, even if its own list is
        // empty; its toolbar counts then show zero.
        if (fitItems != null && DeviceUUIDs.Any())
        {
            builder.OpenComponent<FluentToolbar>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(toolbar => RenderPublishToolbar(toolbar, fitItems, false)));
            builder.CloseComponent();

            // The lock exists only while this section runs. It confirms browser navigation and
            // sends in-app navigation through OnBeforeInternalNavigation.
            if (isRunning)
            {
                builder.OpenComponent<NavigationLock>(2);
                builder.AddComponentParameter(3, "ConfirmExternalNavigation", true);
                builder.AddComponentParameter(4, "OnBeforeInternalNavigation", EventCallback.Factory.Create<LocationChangingContext>(this, OnBeforeInternalNavigation));
                builder.CloseComponent();
            }

            builder.OpenComponent<FluentGrid>(5);
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<FluentGridItem>(0);
                grid.AddComponentParameter(1, "xs", (int?)12);
                grid.AddAttribute(2, "ChildContent", (RenderFragment)(item => RenderResultsGrid(item, fitItems, false)));
                grid.CloseComponent();

                grid.OpenComponent<FluentGridItem>(3);
                grid.AddComponentParameter(4, "Justify", (JustifyContent?)JustifyContent.Center);
                grid.AddComponentParameter(5, "xs", (int?)12);
                grid.AddAttribute(6, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<FluentIcon<Icons.Regular.Size48.ArrowUp>>(7);
                    item.AddComponentParameter(8, "Value", new Icons.Regular.Size48.ArrowUp());
                    item.CloseComponent();
                }));
                grid.CloseComponent();
            }));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<FluentLabel>(7);
            builder.AddAttribute(8, "ChildContent", (RenderFragment)(label => label.AddContent(9, "There are no devices to publish to.")));
            builder.CloseComponent();
        }

        builder.OpenComponent<FluentGrid>(10);
        builder.AddAttribute(11, "ChildContent", (RenderFragment)(grid =>
        {
            grid.OpenComponent<FluentGridItem>(0);
            grid.AddComponentParameter(1, "Justify", (JustifyContent?)JustifyContent.Center);
            grid.AddComponentParameter(2, "xs", (int?)12);
            grid.AddAttribute(3, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenElement(4, "div");
                item.OpenComponent<FluentLabel>(5);
                item.AddComponentParameter(6, "Alignment", (HorizontalAlignment?)HorizontalAlignment.Center);
                // The null-conditional access renders an empty name and code if the collection is
                // null.
                item.AddAttribute(7, "ChildContent", (RenderFragment)(label => label.AddContent(8, $"{DesignCollectionDTOV2?.DesignCollectionName} ({DesignCollectionDTOV2?.DesignCollectionCode})")));
                item.CloseComponent();
                item.OpenComponent<DesignViewerComponent>(9);
                item.AddComponentParameter(10, "Design", DesignDTOV2);
                item.AddComponentParameter(11, "EnableSelection", false);
                item.CloseComponent();
                item.CloseElement();
            }));
            grid.CloseComponent();
        }));
        builder.CloseComponent();

        // Uses the same condition as the first section, but its toolbar is forced and the section
        // is guarded by isWrongRunning.
        if (wrongItems != null && DeviceUUIDs.Any())
        {
            builder.AddMarkupContent(12, "<br>");
            builder.OpenComponent<FluentMessageBar>(13);
            builder.AddComponentParameter(14, "Intent", (MessageIntent?)MessageIntent.Warning);
            builder.AddAttribute(15, "ChildContent", (RenderFragment)(bar => bar.AddContent(16, "The selected design has a different resolution from the devices below. Forcing a resolution mismatch may result in a warped or disfigured design.")));
            builder.CloseComponent();
            builder.AddMarkupContent(17, "<br>");

            builder.OpenComponent<FluentToolbar>(18);
            builder.AddAttribute(19, "ChildContent", (RenderFragment)(toolbar => RenderPublishToolbar(toolbar, wrongItems, true)));
            builder.CloseComponent();

            if (isWrongRunning)
            {
                builder.OpenComponent<NavigationLock>(20);
                builder.AddComponentParameter(21, "ConfirmExternalNavigation", true);
                builder.AddComponentParameter(22, "OnBeforeInternalNavigation", EventCallback.Factory.Create<LocationChangingContext>(this, OnBeforeInternalNavigation));
                builder.CloseComponent();
            }

            builder.OpenComponent<FluentGrid>(23);
            builder.AddAttribute(24, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<FluentGridItem>(0);
                grid.AddComponentParameter(1, "xs", (int?)12);
                grid.AddAttribute(2, "ChildContent", (RenderFragment)(item => RenderResultsGrid(item, wrongItems, true)));
                grid.CloseComponent();
            }));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<FluentLabel>(25);
            builder.AddAttribute(26, "ChildContent", (RenderFragment)(label => label.AddContent(27, "There are no devices to publish to.")));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Builds one section's toolbar: a publish button, then count badges for Ready, Pending,
    /// Running, Finished and Faulted rows in that order. force switches the button to warning
    /// styling and the Force Publish label, and ties it to isWrongRunning.
    /// </summary>
    private void RenderPublishToolbar(RenderTreeBuilder builder, ValueList<DesignPublishResultsModel> items, bool force)
    {
        builder.OpenComponent<FluentSecureButton>(0);
        if (force)
        {
            builder.AddComponentParameter(1, "BackgroundColor", "var(--warning)");
            builder.AddComponentParameter(2, "Color", "var(--foreground-on-accent-rest)");
        }
        else
        {
            builder.AddComponentParameter(3, "Appearance", (Appearance?)Appearance.Accent);
        }
        builder.AddComponentParameter(4, "Disabled", force ? isWrongRunning : isRunning);
        builder.AddComponentParameter(5, "Policy", "Publish designs to devices");
        // The click publishes every row in items whatever its status, including rows already
        // Completed.
        builder.AddComponentParameter(6, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PublishDesignToDevices(items.Select(i => i.DeviceUUID).ToArray(), GetRunningSetter(force))));
        builder.AddComponentParameter(7, "IconStart", force ? new Icons.Regular.Size16.ArrowUpload().WithColor("var(--foreground-on-accent-rest)") : new Icons.Regular.Size16.ArrowUpload());
        builder.AddAttribute(8, "ChildContent", (RenderFragment)(content => content.AddContent(9, force ? "Force Publish" : "Start Publish")));
        builder.CloseComponent();

        builder.OpenComponent<FluentSpacer>(10);
        builder.AddComponentParameter(11, "Width", (int?)25);
        builder.CloseComponent();

        // Ready is added only when any row is still None, and the badge's own ShowWhen also hides
        // a zero count.
        if (items.Any(x => x.DesignPublishStatus == DesignPublishStatus.None))
            RenderStatusBadge<Icons.Regular.Size24.Alert>(builder, 12, items.Count(x => x.DesignPublishStatus == DesignPublishStatus.None), "Ready", Color.Neutral, null, true);

        builder.OpenComponent<FluentSpacer>(13);
        builder.AddComponentParameter(14, "Width", (int?)25);
        builder.CloseComponent();

        RenderStatusBadge<Icons.Regular.Size24.Hourglass>(builder, 15, items.Count(x => x.DesignPublishStatus == DesignPublishStatus.Pending), "Pending", Color.Neutral, null, false);

        builder.OpenComponent<FluentSpacer>(16);
        builder.AddComponentParameter(17, "Width", (int?)25);
        builder.CloseComponent();

        RenderStatusBadge<Icons.Regular.Size24.Play>(builder, 18, items.Count(x => x.DesignPublishStatus == DesignPublishStatus.Running), "Running", Color.Neutral, null, false);

        builder.OpenComponent<FluentSpacer>(19);
        builder.AddComponentParameter(20, "Width", (int?)25);
        builder.CloseComponent();

        RenderStatusBadge<Icons.Regular.Size24.Checkmark>(builder, 21, items.Count(x => x.DesignPublishStatus == DesignPublishStatus.Completed), "Finished", Color.Success, Color.Success, false);

        builder.OpenComponent<FluentSpacer>(22);
        builder.AddComponentParameter(23, "Width", (int?)25);
        builder.CloseComponent();

        RenderStatusBadge<Icons.Regular.Size24.ErrorCircle>(builder, 24, items.Count(x => x.DesignPublishStatus == DesignPublishStatus.Error), "Faulted", Color.Warning, Color.Error, true);
    }

    /// <summary>
    /// OpenRegion gives each badge its own sequence space, so inner numbers 0 to 12 can repeat
    /// across the five calls without clashing. A background colour renders a filled badge in that
    /// colour, and without one the badge uses the accent appearance; onlyWhenAny hides the badge
    /// when count is zero.
    /// </summary>
    private static void RenderStatusBadge<TIcon>(RenderTreeBuilder builder, int sequence, int count, string title, Color iconColor, Color? backgroundColor, bool onlyWhenAny)
        where TIcon : Icon, new()
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<FluentCounterBadge>(0);
        builder.AddComponentParameter(1, "Count", (int?)count);
        if (backgroundColor.HasValue)
        {
            builder.AddComponentParameter(2, "Color", (Color?)Color.Fill);
            builder.AddComponentParameter(3, "BackgroundColor", backgroundColor);
        }
        else
        {
            builder.AddComponentParameter(4, "Appearance", (Appearance?)Appearance.Accent);
        }
        if (onlyWhenAny)
            builder.AddComponentParameter(5, "ShowWhen", (Func<int?, bool>)(x => x.GetValueOrDefault() > 0));
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<FluentLabel>(7);
            content.AddAttribute(8, "ChildContent", (RenderFragment)(label =>
            {
                label.OpenComponent<FluentIcon<TIcon>>(9);
                label.AddComponentParameter(10, "Title", title);
                label.AddComponentParameter(11, "Value", new TIcon());
                label.AddComponentParameter(12, "Color", (Color?)iconColor);
                label.CloseComponent();
            }));
            content.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Wraps one section's rows in a horizontally scrolling div; the grid's 1200px minimum width
    /// makes it scroll on narrower screens, and its Loading state follows IsLoading.
    /// </summary>
    private void RenderResultsGrid(RenderTreeBuilder builder, ValueList<DesignPublishResultsModel> items, bool force)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "widegrid");
        builder.AddAttribute(2, "style", "width: 100%; overflow-x: scroll;");
        builder.OpenComponent<FluentDataGrid<DesignPublishResultsModel>>(3);
        builder.AddComponentParameter(4, "Loading", IsLoading);
        builder.AddComponentParameter(5, "Items", items.AsQueryable());
        builder.AddComponentParameter(6, "Pagination", pagination);
        builder.AddComponentParameter(7, "Style", "min-width: 1200px; min-height: 150px;");
        builder.AddComponentParameter(8, "ResizableColumns", true);
        builder.AddAttribute(9, "ChildContent", (RenderFragment)(columns => RenderResultColumns(columns, force)));
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// Adds five columns: a device link, status, progress, current design and a Retry button. force
    /// decides only which running flag disables Retry and which flag its run sets.
    /// </summary>
    private void RenderResultColumns(RenderTreeBuilder builder, bool force)
    {
        builder.OpenComponent<TemplateColumn<DesignPublishResultsModel>>(0);
        builder.AddComponentParameter(1, "Sortable", (bool?)true);
        builder.AddComponentParameter(2, "SortBy", GridSort<DesignPublishResultsModel>.ByAscending(d => d.DeviceName));
        builder.AddComponentParameter(3, "Tooltip", true);
        builder.AddComponentParameter(4, "Title", "Device");
        builder.AddAttribute(5, "ChildContent", (RenderFragment<DesignPublishResultsModel>)(context => cell =>
        {
            cell.OpenComponent<FluentSecureAnchor>(6);
            cell.AddComponentParameter(7, "Policy", "Read access for device screens");
            // Each device cell links to that device's details in the Displays area.
            cell.AddComponentParameter(8, "Href", ((IAreaNavigationService)EliteNavigationService).GetAreaDetails("Displays", context.DeviceUUID));
            cell.AddComponentParameter(9, "Appearance", (Appearance?)Appearance.Hypertext);
            cell.AddAttribute(10, "ChildContent", (RenderFragment)(text =>
            {
                text.AddContent(11, context.DeviceName);
                text.AddContent(12, " - ");
                text.AddContent(13, context.DeviceCode);
            }));
            cell.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<TemplateColumn<DesignPublishResultsModel>>(14);
        builder.AddComponentParameter(15, "Sortable", (bool?)true);
        builder.AddComponentParameter(16, "SortBy", GridSort<DesignPublishResultsModel>.ByAscending(d => d.DesignPublishStatus));
        builder.AddComponentParameter(17, "Title", "Status");
        builder.AddAttribute(18, "ChildContent", (RenderFragment<DesignPublishResultsModel>)(context => cell =>
        {
            cell.OpenComponent<FluentLabel>(19);
            cell.AddComponentParameter(20, "Color", (Color?)GetStatusColor(context.DesignPublishStatus));
            cell.AddAttribute(21, "ChildContent", (RenderFragment)(text => text.AddContent(22, context.DesignPublishStatus)));
            cell.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<TemplateColumn<DesignPublishResultsModel>>(23);
        builder.AddComponentParameter(24, "Sortable", (bool?)true);
        // Progress sorts by status, the same key as the Status column.
        builder.AddComponentParameter(25, "SortBy", GridSort<DesignPublishResultsModel>.ByAscending(d => d.DesignPublishStatus));
        builder.AddComponentParameter(26, "Title", "Progress");
        builder.AddAttribute(27, "ChildContent", (RenderFragment<DesignPublishResultsModel>)(context => cell =>
        {
            cell.OpenComponent<TaskLoadingMessageBar>(28);
            // The message bar receives the row's publish task and latest progress; on error it
            // links to the log list in a new tab.
            cell.AddComponentParameter(29, "RemoteTask", context.PublishTask);
            cell.AddComponentParameter(30, "BackgroundProgressDTOs", context.BackgroundProgressDTOs);
            cell.AddAttribute(31, "ErrorMessage", (RenderFragment)(message =>
            {
                message.OpenElement(32, "a");
                message.AddAttribute(33, "target", "_blank");
                message.AddAttribute(34, "href", ((IAreaNavigationService)EliteNavigationService).GetAreaList("Logs"));
                message.AddContent(35, "Failed to publish - see logs");
                message.CloseElement();
            }));
            cell.AddAttribute(36, "InfoMessage", (RenderFragment)(message =>
            {
                message.OpenComponent<FluentLabel>(37);
                message.AddAttribute(38, "ChildContent", (RenderFragment)(label => label.AddContent(39, "Publishing...")));
                message.CloseComponent();
            }));
            cell.AddAttribute(40, "SuccessMessage", (RenderFragment)(message =>
            {
                message.OpenComponent<FluentLabel>(41);
                message.AddAttribute(42, "ChildContent", (RenderFragment)(label => label.AddContent(43, "Publish Successful!")));
                message.CloseComponent();
            }));
            cell.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<TemplateColumn<DesignPublishResultsModel>>(44);
        builder.AddComponentParameter(45, "Sortable", (bool?)true);
        // Sorts by the device's current design name; rows whose device had no design were given
        // DesignCollectionMiniDTOV2.Default when built.
        builder.AddComponentParameter(46, "SortBy", GridSort<DesignPublishResultsModel>.ByAscending(d => d.Design.DesignCollectionName));
        builder.AddComponentParameter(47, "Tooltip", true);
        builder.AddComponentParameter(48, "Title", "Current Design");
        builder.AddAttribute(49, "ChildContent", (RenderFragment<DesignPublishResultsModel>)(context => cell =>
        {
            cell.OpenComponent<FluentLabel>(50);
            cell.AddAttribute(51, "ChildContent", (RenderFragment)(text =>
            {
                text.AddContent(52, context.Design.DesignCollectionName);
                text.AddContent(53, " - ");
                text.AddContent(54, context.Design.DesignCollectionCode);
            }));
            cell.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<TemplateColumn<DesignPublishResultsModel>>(55);
        builder.AddAttribute(56, "ChildContent", (RenderFragment<DesignPublishResultsModel>)(context => cell =>
        {
            cell.OpenComponent<FluentSecureButton>(57);
            cell.AddComponentParameter(58, "Disabled", force ? isWrongRunning : isRunning);
            cell.AddComponentParameter(59, "Policy", "Publish designs to devices");
            // Retry republishes only this row's device, through the single-device overload.
            cell.AddComponentParameter(60, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PublishDesignToDevices(GetRunningSetter(force), context.DeviceUUID)));
            cell.AddComponentParameter(61, "IconStart", new Icons.Regular.Size16.ArrowClockwise());
            cell.AddAttribute(62, "ChildContent", (RenderFragment)(content => content.AddContent(63, "Retry")));
            cell.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
