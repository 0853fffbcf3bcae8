/*
 * Shows one device group's details as a Blazor component whose render tree is built by hand from
 * Fluent UI components. GetDataBackgroundAsync loads the group and the full device list in
 * parallel and reduces them to a wrapper model: the group, the distinct design collection UUIDs of
 * its devices, and its device count. BuildRenderTree reads that model through GetDataSnapshot and
 * hands it to the toolbar, details and tabs builders. The toolbar buttons edit, delete, export,
 * publish a design (by navigating to a publish job list) and push live data to the group's
 * devices. RemoteSendDataTask and LastRemoteTask carry the running send operation between the
 * click handler and later renders, driving the button's loading state and the message bar.
 */
using ZALNOTOR.UI.Components.Components.Common;
using ZALNOTOR.UI.Components.Components.Common.Anchor;
using FluentAnchorSubscription = ZALNOTOR.UI.Components.Components.Common.Anchor.FluentAnchorSubscription;
using ZALNOTOR.UI.Components.Components.Collections;
using ZALNOTOR.UI.Components.Components.Devices.Dialogs;
using ZALNOTOR.UI.Components.Components.Misc;
using ZALNOTOR.UI.Components.Components.Misc.Dialogs;
using ZALNOTOR.UI.Components.Components.Tasks;
using CEGlobalState = ZALNOTOR.UI.Components.CEGlobalState;
using ZenroRo.Drawing.Abstractions;
using ZenroRo.Elite.TotalClient.Abstractions;
using ZenroRo.Elite.TotalClient.Abstractions.DeviceV2;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2;
using ZenroRo.Elite.TotalClient.Abstractions.GroupsV2;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using ZenroRo.Elite.TotalClient.Abstractions.RemoteServicesV2;
using ZenroRo.FluentUI.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;
using ZenroRo.Elite.TotalClient.Abstractions.ElitePlus.LiveData;
using ZenroRo.Elite.TotalClient.Abstractions.SubscriptionsV2;
using Microsoft.Extensions.Logging;
using ZenroRo.Core.Tools.Collections;
using ZenroRo.Core.Tools.BackgroundProgress;
using Icons = Microsoft.FluentUI.AspNetCore.Components.Icons;

namespace ZALNOTOR.UI.Components.Components.Devices;

public class GroupDetailView : DataFetcherComponent<GroupDetailView.GroupDetailViewWrapperModel>
{
    /// <summary>
    /// ItemsPerPage starts at 1 here and is overwritten from CEGlobalState.ItemsPerPage on every
    /// render that has data.
    /// </summary>
    private readonly PaginationState pagination = new PaginationState { ItemsPerPage = 1 };
    /// <summary>
    /// Task shown by TaskLoadingMessageBar. It stays null until the first Send Data click, after
    /// which it is the same task as RemoteSendDataTask.
    /// </summary>
    private Task? LastRemoteTask = null;
    /// <summary>
    /// The Send Data button shows as loading while this task exists and has not completed. It is
    /// replaced on each click.
    /// </summary>
    private Task? RemoteSendDataTask = null;
    private readonly List<Task>? RemoteUploadTasks = new();
    /// <summary>
    /// Passed unchanged to TaskLoadingMessageBar on every render with data.
    /// </summary>
    private readonly BackgroundProgressDTOs? BackgroundProgressDTOs;
    private readonly string PublishMessage = string.Empty;
    private readonly List<string>? PerDeviceMessages = [];
    private readonly Task? RemoteUploadTask;

    [Inject]
    private IDrawingServiceV2 DrawingService { get; set; } = default!;

    [Inject]
    private IDeviceServiceV2 DeviceService { get; set; } = default!;

    [Inject]
    private IDeviceGroupServiceV2 DeviceGroupService { get; set; } = default!;

    [Inject]
    private IDesignCollectionServiceV2 DesignCollectionService { get; set; } = default!;

    /// <summary>
    /// Builds the navigation targets used here: the Groups list after a delete, the subscription
    /// details link, and the design publish job list.
    /// </summary>
    [Inject]
    public required IEliteNavigationService eliteNavigationService { get; set; }

    [Inject]
    private IDeviceGroupDialogFactory DeviceGroupDialogFactory { get; set; } = default!;

    [Inject]
    private CEGlobalState CEGlobalState { get; set; } = default!;

    [Inject]
    private ILiveDataAPI LiveDataAPI { get; set; } = default!;

    [Inject]
    private ISubscriptionServiceV2 SubscriptionService { get; set; } = default!;

    [Inject]
    private IRemoteServiceV2 RemoteService { get; set; } = default!;

    [Inject]
    private ILogger<GroupDetailView> Logger { get; set; } = default!;

    [Inject]
    private IDesignPickerDialogFactory DesignPickerDialogFactory { get; set; } = default!;

    [Inject]
    private NavigationManager Navigation { get; set; } = default!;

    [Inject]
    private IDialogService DialogService { get; set; } = default!;

    /// <summary>
    /// Route or parent parameter identifying the group. It is used to fetch the group, to delete
    /// it, and to filter devices in UploadToDevice.
    /// </summary>
    [Parameter]
    public required string DeviceGroupUUID { get; set; }

    /// <summary>
    /// Filled by the reference capture in BuildRenderTree, which only runs when data exists. The
    /// Export button is rendered in the same branch, so the capture is in place before the button
    /// can be clicked.
    /// </summary>
    private DownloadHidden _downloadhiddencontrol { get; set; } = default!;

    /// <summary>
    /// Serializes the whole current wrapper model (group, design collection UUIDs and device
    /// count), not just the group DTO, and passes it with the label "Group".
    /// </summary>
    public Task ButtonExportClick(MouseEventArgs mouseEventArgs)
    {
        GroupDetailViewWrapperModel data = GetDataSnapshot();
        return _downloadhiddencontrol.DownloadObjectAsJson(data, "Group");
    }

    /// <summary>
    /// Only opens the dialog and waits for it. The data is not reloaded here; DeviceGroupService is
    /// one of the registered refresh sources.
    /// </summary>
    private async Task EditDeviceGroup(string deviceGroupUUID)
    {
        await DeviceGroupDialogFactory.OpenEditDialogAsync(deviceGroupUUID, LifetimeCancellationToken);
    }

    /// <summary>
    /// Asks for confirmation, then deletes and leaves the page. Nothing happens if the dialog is
    /// cancelled or dismissed.
    /// </summary>
    private async Task DeleteGroupAsync()
    {
        // The dialog is modal with focus trapped, so the page cannot be used until the user
        // answers.
        DialogParameters parameters = new()
        {
            Title = "Confirmation",
            PrimaryAction = "OK",
            SecondaryAction = "Cancel",
            TrapFocus = true,
            Modal = true,
            PreventScroll = true
        };
        IDialogReference dialog = await DialogService.ShowDialogAsync<ConfirmDialog>(new ConfirmModel("Are you sure you want to delete this device group?"), parameters);

        DialogResult dialogResult = await dialog.Result;

        if (!dialogResult.Cancelled)
        {
            // Automatic refresh is switched off before the removal, so the registered refresh
            // events do not start a fetch of the group that is being deleted.
            await SetAutomaticRefreshAsync(false);
            // The service takes a batch of UUIDs, so the single group is wrapped in a one-element
            // array.
            await DeviceGroupService.RemoveDeviceGroupsAsync(new string[] { DeviceGroupUUID }, LifetimeCancellationToken);
            // forceLoad false and replace false give a client-side navigation that adds a history
            // entry instead of reloading the app.
            Navigation.NavigateTo(eliteNavigationService.GetAreaList("Groups"), false, false);
        }
    }

    /// <summary>
    /// Registers four sources as automatic refresh events: groups, design collections, devices and
    /// the global state. A change reported by any of them is meant to trigger a fresh
    /// GetDataBackgroundAsync.
    /// </summary>
    protected override Task<DataFetcherOptions> SetDataFetcherOptionsAsync
        (DataFetcherOptions options)
    {
        options.AutomaticRefreshEvents =
        [
            CreateRefreshEvent(DeviceGroupService),
            CreateRefreshEvent(DesignCollectionService),
            CreateRefreshEvent(DeviceService),
            CreateRefreshEvent(CEGlobalState)
        ];
        return base.SetDataFetcherOptionsAsync(options);
    }

    /// <summary>
    /// Both requests start before anything is awaited, so they run concurrently. WhenAll throws if
    /// either one fails; the two awaits after it then return results that are already complete. The
    /// whole device list is fetched and filtered on the client. For example, devices A(g1,c1),
    /// B(g1,c1), C(g1,c2) and D(g2,c3) for group g1 give UUIDs [c1, c2] and a count of 3.
    /// </summary>
    protected override async Task<GroupDetailViewWrapperModel> GetDataBackgroundAsync(CancellationToken cancellationToken)
    {
        Task<DeviceGroupDTOV2> groupTask = DeviceGroupService.GetDeviceGroupAsync(DeviceGroupUUID, cancellationToken);
        Task<DeviceDTOV2[]> devicesTask = DeviceService.GetDevicesAsync(cancellationToken);
        await Task.WhenAll(groupTask, devicesTask);

        DeviceGroupDTOV2 group = await groupTask;
        DeviceDTOV2[] _data = await devicesTask;
        // Devices are matched against the UUID of the returned group. Distinct removes repeats
        // when several devices use the same design collection.
        string[] DesignCollectionUUIDs = _data.Where(x => x.DeviceGroupUUID == group.DeviceGroupUUID).Select(x => x.DesignCollectionUUID).Distinct().ToArray();
        int DevicesCount = _data.Where(x => x.DeviceGroupUUID == group.DeviceGroupUUID).Count();

        // return data
        return new GroupDetailViewWrapperModel(group, DesignCollectionUUIDs, DevicesCount);
    }

    /// <summary>
    /// For each (subscription, device) pair, loads the subscription one at a time and skips it
    /// unless it has an access token and at least one feature. Live data is cached per token for
    /// each feature, so devices that share a token fetch weather, stocks or news once. For example,
    /// two devices on token T with Weather and News make two fetches, four sends and two screenshot
    /// requests. Sends use CancellationToken.None, so they are not tied to the component's
    /// lifetime. Screenshot requests are tied to it.
    /// </summary>
    private async Task UpdateDataTaskAsync((string SubscriptionUUID, string DeviceUUID)[] subscriptionUUIDs)
    {
        var DataTasks = new List<Task>();
        var ScreenTasks = new List<Task>();
        var weatherResponses = new Dictionary<string, LiveDataResponseDTO>();
        var stockResponses = new Dictionary<string, LiveDataResponseDTO>();
        var newsResponses = new Dictionary<string, LiveDataNewsResponseDTO>();

        foreach (var (SubscriptionUUID, DeviceUUID) in subscriptionUUIDs)
        {
            SubscriptionDTOV2 sub = await SubscriptionService.GetSubscriptionAsync(SubscriptionUUID, LifetimeCancellationToken);
            string deviceToken = sub.SubscriptionAccessToken;
            // An empty token or an empty feature set skips the device entirely, so it also gets no
            // screenshot request.
            if (!string.IsNullOrEmpty(deviceToken) && sub.SubscriptionFeatures.Count != 0)
            {
                if (sub.SubscriptionFeatures.Contains(SubscriptionFeatures.Weather))
                {
                    LiveDataResponseDTO liveData;
                    // Cache lookup keyed by the subscription access token. The first device with a
                    // given token fetches; later devices reuse the response.
                    if (!weatherResponses.ContainsKey(deviceToken))
                    {
                        liveData = await LiveDataAPI.GetWeatherDataAsync(deviceToken);
                        weatherResponses.Add(deviceToken, liveData);
                    }
                    else
                    {
                        liveData = weatherResponses[deviceToken];
                    }
                    // The send is started but not awaited, so sends to all devices overlap. They
                    // are awaited together after the loop.
                    DataTasks.Add(RemoteService.SendWeatherDataAsync(DeviceUUID, liveData, RemoteServiceDefaults.SendWeatherDataTimeout, CancellationToken.None));
                }
                if (sub.SubscriptionFeatures.Contains(SubscriptionFeatures.Stocks))
                {
                    LiveDataResponseDTO liveData;
                    if (!stockResponses.ContainsKey(deviceToken))
                    {
                        liveData = await LiveDataAPI.GetStockDataAsync(deviceToken);
                        stockResponses.Add(deviceToken, liveData);
                    }
                    else
                    {
                        liveData = stockResponses[deviceToken];
                    }
                    DataTasks.Add(RemoteService.SendStockDataAsync(DeviceUUID, liveData, RemoteServiceDefaults.SendStockDataTimeout, CancellationToken.None));
                }
                if (sub.SubscriptionFeatures.Contains(SubscriptionFeatures.News))
                {
                    LiveDataNewsResponseDTO liveData;
                    if (!newsResponses.ContainsKey(deviceToken))
                    {
                        // The news request also takes the subscription's NewsFeedType, while the
                        // cache below is keyed by token alone.
                        liveData = await LiveDataAPI.GetNewsDataAsync(deviceToken, sub.NewsFeedType);
                        newsResponses.Add(deviceToken, liveData);
                    }
                    else
                    {
                        liveData = newsResponses[deviceToken];
                    }
                    DataTasks.Add(RemoteService.SendNewsDataAsync(DeviceUUID, liveData, RemoteServiceDefaults.SendNewsDataTimeout, CancellationToken.None));
                }

                // A screenshot is requested for every eligible device, even one whose features
                // include none of the three data types.
                ScreenTasks.Add(RemoteService.AquireNewScreenShotAsync(DeviceUUID, RemoteServiceDefaults.AquireNewScreenShotTimeout, LifetimeCancellationToken));
            }
        }
        // Only failures from the collected send and screenshot tasks are logged and swallowed
        // here. Exceptions thrown while loading subscriptions or live data inside the loop reach
        // the caller.
        try
        {
            // Data sends are awaited before screenshot results, and each WhenAll surfaces the
            // first failure.
            await Task.WhenAll(DataTasks);
            await Task.WhenAll(ScreenTasks);
        }
        catch (Exception e)
        {
            Logger.LogError(e, "Error occurred while sending data to device");
        }
    }

    /// <summary>
    /// Reads the devices again instead of using the snapshot, keeps those in the snapshot's group
    /// that have a subscription source, and starts the send. The task is stored so that renders
    /// during the send can show the loading state and the message bar.
    /// </summary>
    private async Task SendData(MouseEventArgs args)
    {

        var data = GetDataSnapshot();
        if (data is not null)
        {
            DeviceDTOV2[] _data = await DeviceService.GetDevicesAsync(CancellationToken.None);
            // Pairs each subscription UUID with its device UUID. The two filters ensure
            // SubscriptionSource is non-null before the null-forgiving access.
            var devicesWithSubscriptionUUIDs = _data
                .Where(x => x.DeviceGroupUUID is not null && x.DeviceGroupUUID == data.DeviceGroup?.DeviceGroupUUID)
                .Where(x => x.SubscriptionSource is not null)
                .Select(x => (x.SubscriptionSource!.SubscriptionUUID, x.DeviceUUID))
                .ToArray();

            Task sendTask1 = UpdateDataTaskAsync(devicesWithSubscriptionUUIDs);

            RemoteSendDataTask = sendTask1;

            // Once the send finishes, the view re-renders so the loading state clears. InvokeAsync
            // moves StateHasChanged onto the renderer's dispatcher, because the continuation can
            // run on a thread-pool thread. LifetimeCancellationToken stops the continuation from
            // running after the component's lifetime ends.
            RemoteSendDataTask.ContinueWith((x, y) => InvokeAsync(StateHasChanged), TaskContinuationOptions.None, LifetimeCancellationToken);
            LastRemoteTask = RemoteSendDataTask;
        }
        // Awaiting here keeps the click handler pending until every send has been handled.
        await RemoteSendDataTask;
    }

    /// <summary>
    /// No data is uploaded here. The method collects the UUIDs of the devices in this group, lets
    /// the user pick a design, and navigates to the publish job list for that design collection and
    /// those devices.
    /// </summary>
    private async Task UploadToDevice()
    {
        DeviceDTOV2[] _data = await DeviceService.GetDevicesAsync(CancellationToken.None);
        // Filters on the DeviceGroupUUID parameter, not on the loaded snapshot. A group with no
        // devices yields an empty array.
        _data = _data.Where(d => d.DeviceGroupUUID == DeviceGroupUUID).ToArray();
        ArgumentNullException.ThrowIfNull(_data, nameof(_data));

        CEDialogResult<DesignPickerModel> result = await DesignPickerDialogFactory.OpenDesignPickerDialogAsync(CancellationToken.None);
        // Navigation happens only when the picker returns data, was not cancelled, and the chosen
        // item has a design collection UUID.
        if (result.Data != null && !result.Cancelled)
        {
            DesignPickerModel item = result.Data;
            if (item?.DesignCollectionUUID != null)
            {
                Navigation.NavigateTo(eliteNavigationService.GetDesignPublishJobList(item.DesignCollectionUUID, _data.Select(d => d.DeviceUUID).ToArray()), false, false);
            }
        }

    }

    /// <summary>
    /// Sequence numbers are hard-coded constants. Blazor diffs frames by them, so each call site
    /// must keep its number across renders, and new frames need numbers of their own. The progress
    /// bar is always rendered. Everything else waits until GetDataSnapshot returns a model.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var data = GetDataSnapshot();

        builder.OpenComponent<FluentProgress>(0);
        builder.AddComponentParameter(1, "Visible", IsLoading);
        builder.CloseComponent();

        if (data is not null)
        {
            builder.OpenComponent<DownloadHidden>(2);
            // Stores the DownloadHidden instance so ButtonExportClick can call it after the
            // render.
            builder.AddComponentReferenceCapture(3, value => _downloadhiddencontrol = (DownloadHidden)value);
            builder.CloseComponent();

            builder.OpenComponent<FluentToolbar>(5);
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(toolbar => BuildToolbar(toolbar, data)));
            builder.CloseComponent();

            builder.OpenComponent<TaskLoadingMessageBar>(46);
            // Gets LastRemoteTask, which is null until the first Send Data click.
            builder.AddComponentParameter(47, "RemoteTask", LastRemoteTask);
            builder.AddComponentParameter(48, "BackgroundProgressDTOs", BackgroundProgressDTOs);
            builder.CloseComponent();
            builder.AddMarkupContent(49, "<br>");

            // Syncs the page size from global state on each render. CEGlobalState is also a
            // refresh source, so changes to it lead to a re-render.
            pagination.ItemsPerPage = CEGlobalState.ItemsPerPage;
            builder.OpenComponent<FluentCard>(50);
            builder.AddComponentParameter(51, "Height", "fit-content");
            builder.AddAttribute(52, "ChildContent", (RenderFragment)(card => BuildDetails(card, data)));
            builder.CloseComponent();

            builder.AddMarkupContent(158, "<br>");
            builder.OpenComponent<FluentDivider>(159);
            builder.AddComponentParameter(160, "Role", DividerRole.Separator);
            builder.CloseComponent();
            builder.AddMarkupContent(161, "<br>");

            builder.OpenComponent<FluentTabs>(162);
            builder.AddComponentParameter(163, "Style", "min-height: 300px;");
            builder.AddAttribute(164, "ChildContent", (RenderFragment)(tabs => BuildTabs(tabs, data)));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Edit, Delete, Publish Design and Send Data are FluentSecureButton instances gated by policy
    /// strings. Export is a plain FluentButton with no policy. The last component receives this
    /// view as its IAutomaticRefresh so it can control this view's refresh.
    /// </summary>
    private void BuildToolbar(RenderTreeBuilder builder, GroupDetailViewWrapperModel data)
    {
        builder.OpenComponent<FluentSecureButton>(7);
        builder.AddComponentParameter(8, "Policy", "Write access on device groups screens");
        // Edit uses the UUID from the loaded group, captured when the toolbar is built.
        builder.AddComponentParameter(9, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs e) => EditDeviceGroup(data.DeviceGroup.DeviceGroupUUID)));
        builder.AddComponentParameter(10, "IconStart", new Icons.Regular.Size16.Edit());
        builder.AddAttribute(11, "ChildContent", (RenderFragment)(content => content.AddContent(12, "Edit")));
        builder.CloseComponent();

        builder.OpenComponent<FluentSecureButton>(14);
        builder.AddComponentParameter(15, "Policy", "Write access on device groups screens");
        builder.AddComponentParameter(16, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, DeleteGroupAsync));
        builder.AddComponentParameter(17, "IconStart", new Icons.Regular.Size16.Delete());
        builder.AddAttribute(18, "ChildContent", (RenderFragment)(content => content.AddContent(19, "Delete")));
        builder.CloseComponent();

        builder.OpenComponent<FluentButton>(21);
        builder.AddComponentParameter(22, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ButtonExportClick));
        builder.AddComponentParameter(23, "IconStart", new Icons.Regular.Size20.SaveCopy());
        builder.AddAttribute(24, "ChildContent", (RenderFragment)(content => content.AddContent(25, "Export")));
        builder.CloseComponent();

        builder.OpenComponent<FluentSecureButton>(27);
        builder.AddComponentParameter(28, "Policy", "Publish designs to devices");
        // Loading is true only when the task exists and is not completed. A null task gives null
        // == false, which is false.
        builder.AddComponentParameter(29, "Loading", RemoteUploadTask?.IsCompleted == false);
        builder.AddComponentParameter(30, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, UploadToDevice));
        builder.AddComponentParameter(31, "IconStart", new Icons.Regular.Size16.ArrowUpload());
        builder.AddAttribute(32, "ChildContent", (RenderFragment)(content => content.AddContent(33, "Publish Design")));
        builder.CloseComponent();

        builder.OpenComponent<FluentSecureButton>(35);
        builder.AddComponentParameter(36, "Title", "Sends weather, stock, and news data to devices with a valid subscription");
        builder.AddComponentParameter(37, "Policy", "Manually send live data");
        // Same null-aware check applied to the running send. The continuation set up in SendData
        // re-renders so this turns false when the send ends.
        builder.AddComponentParameter(38, "Loading", RemoteSendDataTask?.IsCompleted == false);
        builder.AddComponentParameter(39, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SendData));
        builder.AddComponentParameter(40, "IconStart", new Icons.Regular.Size16.WeatherPartlyCloudyDay());
        builder.AddAttribute(41, "ChildContent", (RenderFragment)(content => content.AddContent(42, "Send Data")));
        builder.CloseComponent();

        builder.OpenComponent<ButtonsAutomaticRefresh>(44);
        builder.AddComponentParameter(45, "AutomaticRefreshers", new IAutomaticRefresh[] { this });
        builder.CloseComponent();
    }

    /// <summary>
    /// Lays out a grid: name and subscription rows at full width (xs 12), code and color side by
    /// side at half width (xs 6), then notes at full width.
    /// </summary>
    private void BuildDetails(RenderTreeBuilder builder, GroupDetailViewWrapperModel data)
    {
        builder.OpenComponent<FluentGrid>(53);
        builder.AddComponentParameter(54, "Spacing", 1);
        builder.AddComponentParameter(55, "Justify", JustifyContent.FlexStart);
        builder.AddAttribute(56, "ChildContent", (RenderFragment)(grid =>
        {
            grid.OpenComponent<FluentGridItem>(57);
            grid.AddComponentParameter(58, "xs", 12);
            grid.AddAttribute(59, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<FluentLabel>(60);
                item.AddComponentParameter(61, "Typo", Typography.PageTitle);
                item.AddAttribute(62, "ChildContent", (RenderFragment)(label => label.AddContent(63, data.DeviceGroup.DeviceGroupName)));
                item.CloseComponent();
            }));
            grid.CloseComponent();

            grid.OpenComponent<FluentGridItem>(65);
            grid.AddComponentParameter(66, "xs", 12);
            grid.AddAttribute(67, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenElement(68, "div");
                item.AddAttribute(69, "style", "display: flex");
                item.OpenComponent<FluentStack>(70);
                item.AddComponentParameter(71, "Orientation", Orientation.Vertical);
                item.AddAttribute(72, "ChildContent", (RenderFragment)(stack =>
                {
                    stack.OpenComponent<FluentLabel>(73);
                    stack.AddComponentParameter(74, "Style", "margin-right: 5px");
                    stack.AddComponentParameter(75, "Typo", Typography.Header);
                    stack.AddAttribute(76, "ChildContent", (RenderFragment)(label => label.AddContent(77, "Subscription: ")));
                    stack.CloseComponent();

                    stack.OpenComponent<FluentCard>(79);
                    stack.AddComponentParameter(80, "Style", "background-color: var(--neutral-layer-1)");
                    stack.AddComponentParameter(81, "MinimalStyle", true);
                    stack.AddAttribute(82, "ChildContent", (RenderFragment)(card =>
                    {
                        card.OpenComponent<FluentAnchorSubscription>(83);
                        card.AddComponentParameter(84, "Policy", "Read access for subscription screens");
                        // A missing subscription UUID becomes an empty string, so the details link
                        // is still built.
                        card.AddComponentParameter(85, "Href", eliteNavigationService.GetAreaDetails("EPlusSubs", data.DeviceGroup.SubscriptionUUID ?? string.Empty));
                        card.AddComponentParameter(86, "Typo", Typography.Body);
                        card.AddComponentParameter(87, "Appearance", Appearance.Hypertext);
                        card.AddComponentParameter(88, "SubscriptionUUID", data.DeviceGroup.SubscriptionUUID);
                        card.AddComponentParameter(89, "Subscription", data.DeviceGroup.SubscriptionSource);
                        card.CloseComponent();
                    }));
                    stack.CloseComponent();
                }));
                item.CloseComponent();
                item.CloseElement();
            }));
            grid.CloseComponent();

            grid.OpenComponent<FluentGridItem>(91);
            grid.AddComponentParameter(92, "xs", 6);
            grid.AddAttribute(93, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<FluentStack>(94);
                item.AddComponentParameter(95, "Orientation", Orientation.Vertical);
                item.AddAttribute(96, "ChildContent", (RenderFragment)(stack =>
                {
                    stack.OpenComponent<FluentLabel>(97);
                    stack.AddComponentParameter(98, "Typo", Typography.Header);
                    stack.AddAttribute(99, "ChildContent", (RenderFragment)(label => label.AddContent(100, "Code:")));
                    stack.CloseComponent();

                    stack.OpenComponent<FluentCard>(102);
                    stack.AddComponentParameter(103, "Style", "background-color: var(--neutral-layer-1)");
                    stack.AddComponentParameter(104, "MinimalStyle", true);
                    stack.AddAttribute(105, "ChildContent", (RenderFragment)(card =>
                    {
                        card.OpenComponent<FluentLabel>(106);
                        card.AddComponentParameter(107, "Typo", Typography.Body);
                        card.AddAttribute(108, "ChildContent", (RenderFragment)(label => label.AddContent(109, data.DeviceGroup.DeviceGroupCode)));
                        card.CloseComponent();
                    }));
                    stack.CloseComponent();
                }));
                item.CloseComponent();
            }));
            grid.CloseComponent();

            grid.OpenComponent<FluentGridItem>(111);
            grid.AddComponentParameter(112, "xs", 6);
            grid.AddAttribute(113, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<FluentStack>(114);
                item.AddComponentParameter(115, "Orientation", Orientation.Vertical);
                item.AddAttribute(116, "ChildContent", (RenderFragment)(stack =>
                {
                    stack.OpenComponent<FluentLabel>(117);
                    stack.AddComponentParameter(118, "Typo", Typography.Header);
                    stack.AddAttribute(119, "ChildContent", (RenderFragment)(label => label.AddContent(120, "Color:")));
                    stack.CloseComponent();

                    stack.OpenComponent<FluentCard>(122);
                    stack.AddComponentParameter(123, "Style", "background-color: var(--neutral-layer-1)");
                    stack.AddComponentParameter(124, "MinimalStyle", true);
                    stack.AddAttribute(125, "ChildContent", (RenderFragment)(card =>
                    {
                        card.OpenComponent<FluentStack>(126);
                        card.AddComponentParameter(127, "Orientation", Orientation.Horizontal);
                        card.AddAttribute(128, "ChildContent", (RenderFragment)(row =>
                        {
                            row.OpenComponent<FluentIcon<Icons.Filled.Size20.Circle>>(129);
                            row.AddComponentParameter(130, "Value", new Icons.Filled.Size20.Circle());
                            row.AddComponentParameter(131, "Color", Color.Custom);
                            row.AddComponentParameter(132, "CustomColor", data.DeviceGroup.DeviceGroupColor);
                            row.CloseComponent();

                            row.OpenComponent<FluentLabel>(134);
                            row.AddComponentParameter(135, "Typo", Typography.Body);
                            // Shows a named color if DrawingService has one for the value.
                            // Otherwise it falls back to the raw DeviceGroupColor, which is passed
                            // as the default.
                            row.AddAttribute(136, "ChildContent", (RenderFragment)(label => label.AddContent(137, DrawingService.GetColorNameOrDefault(data.DeviceGroup.DeviceGroupColor, data.DeviceGroup.DeviceGroupColor))));
                            row.CloseComponent();
                        }));
                        card.CloseComponent();
                    }));
                    stack.CloseComponent();
                }));
                item.CloseComponent();
            }));
            grid.CloseComponent();

            grid.OpenComponent<FluentGridItem>(139);
            grid.AddComponentParameter(140, "xs", 12);
            grid.AddAttribute(141, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<FluentStack>(142);
                item.AddComponentParameter(143, "Orientation", Orientation.Vertical);
                item.AddAttribute(144, "ChildContent", (RenderFragment)(stack =>
                {
                    stack.OpenComponent<FluentLabel>(145);
                    stack.AddComponentParameter(146, "Typo", Typography.Header);
                    stack.AddAttribute(147, "ChildContent", (RenderFragment)(label => label.AddContent(148, "Notes:")));
                    stack.CloseComponent();

                    stack.OpenComponent<FluentCard>(150);
                    stack.AddComponentParameter(151, "Style", "background-color: var(--neutral-layer-1)");
                    stack.AddComponentParameter(152, "MinimalStyle", true);
                    stack.AddAttribute(153, "ChildContent", (RenderFragment)(card =>
                    {
                        card.OpenComponent<FluentLabel>(154);
                        card.AddComponentParameter(155, "Typo", Typography.Body);
                        // Null, empty or whitespace-only notes show "No Notes".
                        card.AddAttribute(156, "ChildContent", (RenderFragment)(label => label.AddContent(157, string.IsNullOrWhiteSpace(data.DeviceGroup.DeviceGroupNotes) ? "No Notes" : data.DeviceGroup.DeviceGroupNotes)));
                        card.CloseComponent();
                    }));
                    stack.CloseComponent();
                }));
                item.CloseComponent();
            }));
            grid.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// The Devices tab filters by the group's own Devices list. Design Libraries uses the UUIDs
    /// derived from the device list in GetDataBackgroundAsync. Graph is gated on DevicesCount from
    /// that same device list.
    /// </summary>
    private void BuildTabs(RenderTreeBuilder builder, GroupDetailViewWrapperModel data)
    {
        builder.OpenComponent<FluentTab>(165);
        builder.AddComponentParameter(166, "Label", "Devices");
        builder.AddComponentParameter(167, "LabelStyle", "border-left: 2px solid var(--accent-fill-rest); border-top: 2px solid var(--accent-fill-rest)");
        builder.AddComponentParameter(168, "Icon", new Icons.Regular.Size20.Tv());
        builder.AddAttribute(169, "ChildContent", (RenderFragment)(tab =>
        {
            tab.OpenComponent<DisplayDeviceList>(170);
            tab.AddComponentParameter(171, "DeviceUUIDFilter", data.DeviceGroup.Devices.ToArray());
            tab.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<FluentTab>(173);
        builder.AddComponentParameter(174, "Label", "Design Libraries");
        builder.AddComponentParameter(175, "LabelStyle", "border-left: 2px solid var(--accent-fill-rest); border-top: 2px solid var(--accent-fill-rest)");
        builder.AddComponentParameter(176, "Icon", new Icons.Regular.Size20.DesignIdeas());
        builder.AddAttribute(177, "ChildContent", (RenderFragment)(tab =>
        {
            tab.OpenComponent<CollectionsList>(178);
            tab.AddComponentParameter(179, "DesignCollectionUUIDFilter", data.DesignCollectionUUIDs.ToArray());
            tab.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<FluentTab>(181);
        builder.AddComponentParameter(182, "Label", "Graph");
        builder.AddComponentParameter(183, "LabelStyle", "border-left: 2px solid var(--accent-fill-rest); border-top: 2px solid var(--accent-fill-rest)");
        builder.AddComponentParameter(184, "Icon", new Icons.Regular.Size20.Flowchart());
        builder.AddAttribute(185, "ChildContent", (RenderFragment)(tab =>
        {
            // Graphs are shown only when at least one device reported this group. Otherwise a "No
            // graphs to show!" message is shown.
            if (data.DevicesCount > 0)
            {
                tab.OpenComponent<EliteDeviceGraphs>(186);
                tab.AddComponentParameter(187, "UseGroups", true);
                // The graph filter matches devices by the loaded group's UUID, the same test used
                // for DevicesCount.
                tab.AddComponentParameter(188, "filter", new Func<DeviceDTOV2, bool>(x => x.DeviceGroupUUID == data.DeviceGroup.DeviceGroupUUID));
                tab.CloseComponent();
                // Return skips the empty-state markup below.
                return;
            }
            tab.AddMarkupContent(189, "<br>");
            tab.OpenComponent<FluentLabel>(190);
            tab.AddAttribute(191, "ChildContent", (RenderFragment)(label => label.AddContent(192, "No graphs to show!")));
            tab.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Immutable snapshot produced by GetDataBackgroundAsync and read by every render builder and
    /// by Export. As a record, it compares by its three property values. The Deconstruct method
    /// allows var (group, uuids, count) = model.
    /// </summary>
    public record GroupDetailViewWrapperModel
    {
        public GroupDetailViewWrapperModel(DeviceGroupDTOV2 DeviceGroup, ValueList<string> DesignCollectionUUIDs, int DevicesCount)
        {
            this.DeviceGroup = DeviceGroup;
            this.DesignCollectionUUIDs = DesignCollectionUUIDs;
            this.DevicesCount = DevicesCount;
        }

        public DeviceGroupDTOV2 DeviceGroup { get; init; }

        public ValueList<string> DesignCollectionUUIDs { get; init; }

        public int DevicesCount { get; init; }

        public void Deconstruct(out DeviceGroupDTOV2 DeviceGroup, out ValueList<string> DesignCollectionUUIDs, out int DevicesCount)
        {
            DeviceGroup = this.DeviceGroup;
            DesignCollectionUUIDs = this.DesignCollectionUUIDs;
            DevicesCount = this.DevicesCount;
        }
    }
}
