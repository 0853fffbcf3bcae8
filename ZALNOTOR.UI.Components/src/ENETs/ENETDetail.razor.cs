/*
 * Shows one ENET and runs bulk actions on the devices attached to it. The route value is looked up
 * first as an ENET UUID and then as an IP address, and the result is packed into a Model with the
 * attached device, group and collection UUIDs. Handlers read that snapshot through
 * GetDataSnapshot, or filter all devices by the ENET's IP address. From there they upload designs,
 * assign a group, push live subscription data, show an identity overlay, edit or delete the ENET.
 * Batched remote calls are combined with Task.WhenAll into one task per action, and LastRemoteTask
 * points at the most recent of these.
 */
using ZenroRo.Core.Tools.BackgroundProgress;
using ZenroRo.Elite.TotalClient.Abstractions.CommonV2;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2;
using ZenroRo.Elite.TotalClient.Abstractions.DeviceV2;
using ZenroRo.Elite.TotalClient.Abstractions.ENETv2;
using ZenroRo.Elite.TotalClient.Abstractions.GroupsV2;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using ZenroRo.Elite.TotalClient.Abstractions.RemoteServicesV2;
using ZenroRo.Elite.TotalClient.Abstractions.SubscriptionsV2;
using ZenroRo.FluentUI.Common;
using ZALNOTOR.UI.Components.Components.Collections;
using ZALNOTOR.UI.Components.Components.Common;
using ZALNOTOR.UI.Components.Components.Devices;
using ZALNOTOR.UI.Components.Components.ENETs.Dialogs;
using ZALNOTOR.UI.Components.Components.Misc;
using ZALNOTOR.UI.Components.Components.Misc.Dialogs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Logging;
using Microsoft.FluentUI.AspNetCore.Components;
using Microsoft.FluentUI.AspNetCore.Components.Icons.Regular;
using System.Text.RegularExpressions;

namespace ZALNOTOR.UI.Components.Components.ENETs;

public partial class ENETDetail(
) : DataFetcherComponent<ENETDetail.Model>
{
    /// <summary>
    /// Per-device overlay tasks from the latest locate request; the list is cleared before each new
    /// batch.
    /// </summary>
    private readonly List<Task> RemoteLocationTasks = new();
    private readonly List<Task> RemoteUploadTasks = new();
    private readonly String PublishMessage = string.Empty;
    private String ActionMessage = string.Empty;
    /// <summary>
    /// Per-device group updates; SetGroup swaps in a new list each time, so an earlier batch is not
    /// folded into the next combined task.
    /// </summary>
    private List<Task> RemoteAssignTasks = new();
    /// <summary>
    /// Per-device live-data pushes that SendData gathers into RemoteSendDataTask.
    /// </summary>
    private readonly List<Task> RemoteSendDataTasks = new();

    [Inject]
    private IDeviceServiceV2 deviceService { get; set; } = default!;

    [Inject]
    private IDeviceGroupServiceV2 groupService { get; set; } = default!;

    [Inject]
    IEliteNavigationService _eliteNavigationService { get; set; } = default!;

    [Inject]
    private CEGlobalState CEGlobalState { get; set; } = default!;

    [Inject]
    private IDialogService DialogService { get; set; } = default!;

    [Inject]
    private IDesignCollectionServiceV2 DesignCollectionService { get; set; } = default!;

    [Inject]
    private IRemoteServiceV2 RemoteService { get; set; } = default!;

    [Inject]
    private IDesignPickerDialogFactory DesignPickerDialogFactory { get; set; } = default!;

    [Inject]
    private IENETDialogFactory ENETDialogFactory{ get; set; } = default!;

    [Inject]
    private ZenroRo.Elite.TotalClient.Abstractions.ElitePlus.LiveData.ILiveDataAPI LiveDataAPI { get; set; } = default!;

    [Inject]
    private ISubscriptionServiceV2 SubscriptionService { get; set; } = default!;

    [Inject]
    private IENETServiceV2 enetService { get; set; } = default!;

    [Inject]
    private ILogger<ENETDetail> Logger { get; set; } = default!;

    [Inject]
    private NavigationManager NavigationManager { get; set; } = default!;

    /// <summary>
    /// Route value that may hold either an ENET UUID or an ENET IP address; GetDataBackgroundAsync
    /// tries both.
    /// </summary>
    [Parameter]
    public required string ENETUUID { get; set; }

    /// <summary>
    /// Combined task over RemoteLocationTasks, set on each locate request.
    /// </summary>
    private Task? RemoteLocationTask;

    private readonly Task? RemoteUploadTask;

    private Task? RemoteImportTask;

    /// <summary>
    /// Combined task over RemoteAssignTasks, replaced on each confirmed group assignment.
    /// </summary>
    private Task? RemoteAssignTask;

    private Task? RemoteSendDataTask;

    /// <summary>
    /// IP address cached from the last fetch; SetGroup matches devices against it instead of
    /// reading the snapshot.
    /// </summary>
    private String? ENETIP { get; set; } = default!;

    /// <summary>
    /// Whichever combined remote task was started most recently: assign, send-data or locate.
    /// </summary>
    private Task? LastRemoteTask;

    private readonly BackgroundProgressDTOs BackgroundProgressDTOs = new();

    /// <summary>
    /// Immutable snapshot built at fetch time; the UUID arrays are projected from the ENET's mini
    /// DTOs so handlers need not walk the DTO lists.
    /// </summary>
    public record Model(
ENETDTOV2 enet,
string[] DeviceUUIDs,
string[] DeviceGroupUUIDS,
string[] DesignCollectionUUIDs);

    protected override Task<DataFetcherOptions> SetDataFetcherOptionsAsync(DataFetcherOptions options)
    {
        // Registers refresh events for the device service and the global state, so the data is
        // fetched again when either reports a change.
        options.AutomaticRefreshEvents = new[] { CreateRefreshEvent(deviceService), CreateRefreshEvent(CEGlobalState) };
        return base.SetDataFetcherOptionsAsync(options);
    }

    /// <summary>
    /// When the UUID lookup throws EntityNotFoundException, the same value is retried as an IP
    /// address; if that also fails, both exceptions are thrown together as an AggregateException.
    /// Any other exception from the first call propagates without the fallback.
    /// </summary>
    protected override async Task<Model> GetDataBackgroundAsync(CancellationToken cancellationToken)
    {
        ENETDTOV2? enet = null;

        try
        {
            enet = await enetService.GetENETAsync(ENETUUID, cancellationToken);
        }
        catch (EntityNotFoundException ex1)
        {
            try
            {
                enet = await enetService.GetENETByIPAsync(ENETUUID, cancellationToken);
            }
            catch (EntityNotFoundException ex2)
            {
                throw new AggregateException(ex1, ex2);
            }
        }


        // Side effect of the fetch: later SetGroup calls use this IP, not the snapshot.
        ENETIP = enet.ENETIPAddress;

        return new Model(enet,
            enet.DeviceMiniDTOs.Select(d => d.DeviceUUID).ToArray(),
           enet.DeviceGroupMiniDTOs.Select(d=>d.DeviceGroupUUID).ToArray(),
           enet.DesignCollectionMiniDTOs.Select(d => d.DesignCollectionUUID).ToArray());
    }


    /// <summary>
    /// Opens the design picker and, when a collection is chosen, navigates to the publish job list
    /// for that collection and the devices of the loaded ENET. Throws if no data has been loaded
    /// yet.
    /// </summary>
    private async Task UploadToDevice()
    {
        var data = GetDataSnapshot();

        ArgumentNullException.ThrowIfNull(data, nameof(data));

        var picker = await DesignPickerDialogFactory.OpenDesignPickerDialogAsync(LifetimeCancellationToken);

        if (picker.Data is not null && !picker.Cancelled)
        {
            var x = picker.Data;

            // A picker result without a collection UUID does nothing.
            if (x.DesignCollectionUUID is not null)
                NavigationManager.NavigateTo(
                    _eliteNavigationService.GetDesignPublishJobList(
                        x.DesignCollectionUUID,
                        data.enet.DeviceMiniDTOs.Select(d => d.DeviceUUID).ToArray()));
        }
    }

    /// <summary>
    /// Finds every device whose ENet IP equals ENETIP, lets the user pick a group, then starts one
    /// update per device that sets its DeviceGroupUUID. The updates run concurrently, are not
    /// awaited here, and use CancellationToken.None, so they carry on after this handler returns.
    /// </summary>
    private async Task SetGroup()
    {
        var devices = await deviceService.GetDevicesAsync();

        var _data =
            devices.Where(d => d.ENet.IPAddress == ENETIP)
            .ToArray();

        ArgumentNullException.ThrowIfNull(_data, nameof(_data));

        var dialogParams = new DialogParameters()
        {
            Title = "Set Group for all devices on this ENET",
            PrimaryAction = "Ok",
            SecondaryAction = "Cancel",
            TrapFocus = true,
            Modal = true,
            PreventScroll = true,
            Width = "700px",
        };

        var DialogReference = await DialogService.ShowDialogAsync<GroupPicker>(
            new GroupPickerModel(null, (e) =>  true),
            dialogParams);
        
        var result = await DialogReference.Result;

        if (result.Data is not null && !result.Cancelled)
        {
            var temp = (GroupPickerModel)result.Data;

            // A confirmed dialog with no group chosen starts no updates.
            if (temp.GroupUUID is not null)
            {
                RemoteAssignTasks = new();

                foreach (var device in _data)
                {
                    RemoteAssignTasks.Add(deviceService.UpdateDeviceAsync(device.DeviceUUID, x =>
                    {
                        x.DeviceGroupUUID = temp.GroupUUID;
                    }, CancellationToken.None));
                }

                // The continuation runs whether the updates succeed or fail, and re-renders
                // through InvokeAsync so the Loading state of the Set Group button clears. The
                // combined task itself is kept, so a failed update shows as an error.
                RemoteAssignTask = Task.WhenAll(RemoteAssignTasks);
                RemoteAssignTask.ContinueWith(x =>
                {
                    return InvokeAsync(StateHasChanged);
                });


                LastRemoteTask = RemoteAssignTask;
            }
        }

    }

    /// <summary>
    /// For one device's subscription, fetches the live data each enabled feature needs and sends it
    /// to the device. Weather, stocks and news are handled in that order, one after another, and a
    /// screenshot request follows. It returns early, sending nothing, when the access token is
    /// empty or no features are enabled. An exception from any call ends the task and surfaces
    /// through RemoteSendDataTask.
    /// </summary>
    private async Task UpdateDataTaskAsync((string? subscriptionUUID, string deviceUUID) subscriptionUUIDs)
    {
        var sub = await SubscriptionService.GetSubscriptionAsync(subscriptionUUIDs.subscriptionUUID!, CancellationToken.None);

        string? token = sub.SubscriptionAccessToken;

        if (string.IsNullOrEmpty(token) || sub.SubscriptionFeatures.Count == 0)
            return;

        if (sub.SubscriptionFeatures.Contains(SubscriptionFeatures.Weather))
        {
            var getdata = await LiveDataAPI.GetWeatherDataAsync(token);

            await RemoteService.SendWeatherDataAsync(subscriptionUUIDs.deviceUUID, getdata,
                RemoteServiceDefaults.SendWeatherDataTimeout, CancellationToken.None);

        }

        if (sub.SubscriptionFeatures.Contains(SubscriptionFeatures.Stocks))
        {
            var getdata = await LiveDataAPI.GetStockDataAsync(token);

            await RemoteService.SendStockDataAsync(subscriptionUUIDs.deviceUUID, getdata,
                RemoteServiceDefaults.SendStockDataTimeout, CancellationToken.None);
        }

        if (sub.SubscriptionFeatures.Contains(SubscriptionFeatures.News))
        {
            var getdata = await LiveDataAPI.GetNewsDataAsync(token, sub.NewsFeedType);

            await RemoteService.SendNewsDataAsync(subscriptionUUIDs.deviceUUID, getdata,RemoteServiceDefaults.SendNewsDataTimeout, CancellationToken.None);
        }

        // Also reached when features exist but none of the three above are among them.
        await RemoteService.AquireNewScreenShotAsync(subscriptionUUIDs.deviceUUID, RemoteServiceDefaults.AquireNewScreenShotTimeout, CancellationToken.None);

    }

    /// <summary>
    /// Pairs each device on this ENET's IP address with its subscription UUID and starts
    /// UpdateDataTaskAsync for those that have one. The pushes run concurrently, and a continuation
    /// re-renders once they all finish.
    /// </summary>
    private async Task SendData(MouseEventArgs args)
    {
        Model? data = GetDataSnapshot();

        if (data is not null)
        {

            var devices = await deviceService.GetDevicesAsync();

            var _data =
                devices.Where(x => data.enet.ENETIPAddress == x.ENet.IPAddress);

            var subscriptions = _data.Select(x => (x.SubscriptionSource?.SubscriptionUUID, x.DeviceUUID));

            foreach (var subscriptionUUID in subscriptions.ToArray())
            {
                string? subscriptionUUIDs = subscriptionUUID.SubscriptionUUID;
                string deviceuuid = subscriptionUUID.DeviceUUID;

                // Devices with no subscription source, or a blank UUID, are skipped.
                if (!string.IsNullOrWhiteSpace(subscriptionUUIDs))
                {
                    RemoteSendDataTasks.Add(UpdateDataTaskAsync((subscriptionUUIDs, deviceuuid)));
                }
            }


            RemoteSendDataTask = Task.WhenAll(RemoteSendDataTasks);
            RemoteSendDataTask.ContinueWith(x =>
            {
                return InvokeAsync(StateHasChanged);
            });

            LastRemoteTask = RemoteSendDataTask;

        }

    }


    /// <summary>
    /// Opens the edit dialog for the loaded ENET's UUID and refreshes only when the dialog returns
    /// data and was not cancelled.
    /// </summary>
    private async Task EditENET()
    {
        var data = GetDataSnapshot();

        if (data is not null)
        {
            var res = await ENETDialogFactory.OpenEditDialogAsync(
                data.enet.ENETUUID,
                LifetimeCancellationToken);

            if (res.Data is not null && !res.Cancelled)
            { 
                ManualRefreshDataAsync();
            }

            
        }

    }

    /// <summary>
    /// After confirmation, refuses to delete while the snapshot lists attached devices, showing
    /// ActionMessage instead. Otherwise it removes the ENET and navigates to the ENETs area list.
    /// </summary>
    private async Task DeleteEnetAsync()
    {
        var dialogParams = new DialogParameters()
        {
            Title = "Confirmation",
            PrimaryAction = "OK",
            SecondaryAction = "Cancel",
            TrapFocus = true,
            Modal = true,
            PreventScroll = true,
        };

        var confirmModel = new ConfirmModel("Are you sure you want to delete this ENET?");
        var result = await (await DialogService.ShowDialogAsync<ConfirmDialog>(confirmModel, dialogParams)).Result;

        if (result.Cancelled)
            return;

        //fill with precached data
        var _data = GetDataSnapshot();

        if (_data is not null)
        {
            // Automatic refresh is paused so a background fetch cannot replace the snapshot
            // mid-delete. It is turned back on only on the refusal path; the success path leaves
            // the page.
            await SetAutomaticRefreshAsync(false);

            if (_data.DeviceUUIDs.Any())
            {
                ActionMessage = $"Could not delete " + _data.enet.ENETName + ": Please remove all devices connected to ENET before deleting";

                await SetAutomaticRefreshAsync(true);

                return;
            }


            // The loaded ENET's own UUID: the route value may be its IP address.
            await enetService.RemoveENETsAsync(new[] { _data.enet.ENETUUID }, CancellationToken.None);

            NavigationManager.NavigateTo(_eliteNavigationService.GetAreaList("ENETs"));
        }

    }

    /// <summary>
    /// Navigates to the import job list with the UUIDs of every device the service returns, not
    /// only those on this ENET.
    /// </summary>
    private async Task GoToImport()
    {
        var devices = await deviceService.GetDevicesAsync();

        string[] deviceUUIDs = devices.Select(x => x.DeviceUUID).ToArray();

        string Uri = _eliteNavigationService.GetDesignImportJobList(deviceUUIDs);
        NavigationManager.NavigateTo(Uri);
    }

    /// <summary>
    /// Adds colons to a MAC written without separators, e.g. "001A2B3C4D5E" becomes
    /// "00:1A:2B:3C:4D:5E:", then the trailing colon is trimmed. An odd length keeps its last
    /// character ungrouped, so "ABC" gives "AB:C". Input already holding a colon is returned as is,
    /// and blank input gives null.
    /// </summary>
    private string? ParseMAC(string? rawMAC)
    {
        if (string.IsNullOrWhiteSpace(rawMAC))
            return null;
        if (rawMAC.Contains(':'))
        {
            return rawMAC;
        }
        else
        {
            return Regex.Replace(rawMAC, ".{2}", "$0:").TrimEnd(':');
        }
    }
    

    /// <summary>
    /// Maps the locate menu ids to overlay durations of 5, 15 or 240 minutes; "Clear" passes
    /// TimeSpan.Zero. Any other id throws.
    /// </summary>
    private async Task HandleOnLocateMenuChanged(MenuChangeEventArgs args)
    {
        switch (args.Id)
        {
            case "Show5":
                await LocateDeviceAsync(TimeSpan.FromMinutes(5));
                break;
            case "Show15":
                await LocateDeviceAsync(TimeSpan.FromMinutes(15));
                break;
            case "Show240":
                await LocateDeviceAsync(TimeSpan.FromMinutes(240));
                break;
            case "Clear":
                await LocateDeviceAsync(TimeSpan.Zero);
                break;
            default:
                throw new InvalidOperationException("Invalid menu item:" + args.Id);

        }
    }

    /// <summary>
    /// Starts the overlay call on every device in the snapshot and awaits them together. It does
    /// nothing when the ENET has no devices. LastRemoteTask is set before the await so the pending
    /// batch is visible while it runs.
    /// </summary>
    private async Task LocateDeviceAsync(TimeSpan duration)
    {

        var data = GetDataSnapshot();

        if (!data.DeviceUUIDs.Any())
            return;

        RemoteLocationTasks.Clear();

        foreach (var deviceUUID in data.DeviceUUIDs)
        {
            RemoteLocationTasks.Add(ProcessDeviceAsync(deviceUUID, duration));
        }

        try
        {
            RemoteLocationTask = Task.WhenAll(RemoteLocationTasks);
            LastRemoteTask = RemoteLocationTask;
            await RemoteLocationTask;
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error processing devices, error likely occured in ShowEliteIdentityOverlayAsync");
        }
    }

    /// <summary>
    /// Returns the remote task without awaiting it, so this catch sees only exceptions thrown
    /// before the task is handed back. Failures inside the task reach the catch in
    /// LocateDeviceAsync.
    /// </summary>
    private Task ProcessDeviceAsync(string deviceUUID, TimeSpan duration)
    {
        try
        {
            return RemoteService.ShowEliteIdentityOverlayAsync(
           deviceUUID,
           duration,
           RemoteServiceDefaults.ShowEliteIdentityOverlayTimeout,
           CancellationToken.None);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, $"Error occurred for device {deviceUUID}, in method ShowEliteIdentityOverlayAsync");
            throw;
        }
    }
}
