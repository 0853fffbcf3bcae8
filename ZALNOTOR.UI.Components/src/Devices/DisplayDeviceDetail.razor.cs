namespace ZALNOTOR.UI.Components.Components.Devices;
using ZALNOTOR.UI.Components.Components.Common;
using ZALNOTOR.UI.Components.Components.Devices.Dialogs;
using ZALNOTOR.UI.Components.Components.Misc.Dialogs;
using ZALNOTOR.UI.Components.Components.Tasks;
using ZenroRo.Core.Tools.BackgroundProgress;
using ZenroRo.Elite.TotalClient.Abstractions.CommonV2;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2;
using ZenroRo.Elite.TotalClient.Abstractions.DeviceV2;
using ZenroRo.Elite.TotalClient.Abstractions.ElitePlus.LiveData;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using ZenroRo.Elite.TotalClient.Abstractions.RemoteServicesV2;
using ZenroRo.Elite.TotalClient.Abstractions.SubscriptionsV2;
using ZenroRo.FluentUI.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;
using Microsoft.Extensions.Logging;

/// <summary>
/// This component displays the details of the device
/// </summary>
public partial class DisplayDeviceDetail : DataFetcherComponent<DeviceDTOV2>
{
  /// <summary>
  /// Global state
  /// </summary>
  [Inject]
  private CEGlobalState CEGlobalState { get; set; }

  /// <summary>
  /// Device Service
  /// </summary>
  [Inject]
  private IDeviceServiceV2 deviceServiceV2 { get; set; } = default!;

  /// <summary>
  /// Advanced Device Service
  /// </summary>
  [Inject]
  private IDeviceAdvancedServiceV2 EliteAdvService { get; set; } = default!;

  /// <summary>
  /// Navigation service
  /// </summary>
  [Inject]
  public required IEliteNavigationService eliteNavigationService { get; set; }

  /// <summary>
  /// Dialog Service
  /// </summary>
  [Inject]
  private IDialogService DialogService { get; set; } = default!;

  /// <summary>
  /// Background progress of the running download
  /// </summary>
  private BackgroundProgressDTOs BackgroundProgressDTOs;

  /// <summary>
  /// Navigation Manager
  /// </summary>
  [Inject]
  private NavigationManager Navigation { get; set; } = default!;
  [Parameter]
  public required string DeviceUUID
  {
    get; set;
  }

  /// <summary>
  /// The remote device service, to start remote operations / commands
  /// </summary>
  [Inject]
  private IRemoteServiceV2 RemoteService { get; set; } = default!;

  /// <summary>
  /// Design Collection API for Publish To Device
  /// </summary>
  [Inject]
  private IDesignCollectionServiceV2 DesignCollectionService { get; set; } = default!;

  /// <summary>
  /// The device dialog factory to open device dialogs
  /// </summary>
  [Inject]
  private IDeviceDialogFactory DeviceDialogFactory { get; set; } = default!;

  /// <summary>
  /// The design picker dialog
  /// </summary>
  [Inject]
  private IDesignPickerDialogFactory DesignPickerDialogFactory { get; set; } = default!;

  [Inject]
  private ILiveDataAPI LiveDataAPI { get; set; } = default!;

  [Inject]
  private ISubscriptionServiceV2 SubscriptionService { get; set; } = default!;

  [Inject]
  private IDeviceVersionServiceV2 DeviceVersionService { get; set; } = default!;

  /// <summary>
  /// Gets or sets the remote screenshot task, used to update the screenshot after a click event
  /// </summary>
  private Task RemoteScreenshotTask;

  private ZALNOTOR.UI.Components.Components.Tasks.DownloadHidden _downloadhiddencontrol { get; set; }

  private string screenshotUUIDURL = "";

  /// <summary>
  /// Gets or sets the logger
  /// </summary>
  [Inject]
  private ILogger<DisplayDeviceDetail> _logger { get; set; }

  protected override async Task<DeviceDTOV2> GetDataBackgroundAsync(CancellationToken cancellationToken)
  {
    var device = await deviceServiceV2.GetDeviceAsync(DeviceUUID, cancellationToken);
    // Only the first screenshot UUID is shown. An empty list falls through to the placeholder
    // image.
    if (device.DeviceScreenShotUUIDs.Any())
    {
      screenshotUUIDURL = eliteNavigationService.GetURLScreenshot(device.DeviceScreenShotUUIDs.First());
    }
    else
    {
      // This fallback path is built from the assembly name, so the placeholder is served from this
      // library's static web assets. For example, an assembly named X gives
      // "./_content/X/images/NoScreenShot.png".
      screenshotUUIDURL = "./_content/" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "/images/NoScreenShot.png";
    }
    
    return device;
  }

  protected override Task<DataFetcherOptions> SetDataFetcherOptionsAsync(DataFetcherOptions options)
  {
    // The device is refetched whenever the device service or the global state raises a refresh
    // event.
    options.AutomaticRefreshEvents = new[]
    {
        CreateRefreshEvent(deviceServiceV2),
        CreateRefreshEvent(CEGlobalState)
      };
    return base.SetDataFetcherOptionsAsync(options);
  }

  /*
   * Task references:
   *
   * LastRemoteTask
   *  Set to whatever was last requested
   *  Will be used to determine when to poll for background tasks
   *
   * RemotePingDeviceStatusTask
   *  Sets the message bar in the "device status"
   */

  /// <summary>
  /// Tasks used to display results of remote operations
  /// </summary>
  private Task LastRemoteTask;
  private Task RemoteLocationTask;
  private Task<DownloadCollectionResponseWithStreamV2>? RemoteDownloadTask;
  private readonly Task RemoteUploadTask;
  private Task RemoteImportTask;
  private Task<IRemoteOperationResultV2> RemoteRebootTask;
  private Task<IRemoteOperationResultV2> RemoteRestartTask;
  private Task<IRemoteOperationResultV2> RemotePingDeviceStatusTask;
  private Task RemoteUpdateTask;
  private Task RemoteRotateTask;
  private Task RemoteMaintTask;
  private Task RemoteSendDataTask;
  private Task RemoteTimeZoneTask;

  protected override async Task OnParametersSetAsync()
  {
    // Time zones are loaded on every parameter set, before the base call starts the data fetch, so
    // the dictionary is filled when rendering needs it. If two zones share an Id, ToDictionary
    // throws.
    var timeZoneRequest = await deviceServiceV2.GetEliteTimeZonesAsync(LifetimeCancellationToken);
    _timeZones = timeZoneRequest.ToDictionary(x => x.Id, x => x);

    await base.OnParametersSetAsync();
  }

  #region Edit/Save/Copy/Delete

  /// <summary>
  /// Edit the device
  /// </summary>
  private async Task EditDevice()
  {
    var data = GetDataSnapshot();
    ArgumentNullException.ThrowIfNull(data);

    // The edit result is kept only when the dialog was not cancelled.
    var result = await DeviceDialogFactory.OpenEditDialogAsync(data.DeviceUUID, LifetimeCancellationToken);

    if (result.Cancelled == false)
    {
      _editModel = result.Data;
    }
  }

  /// <summary>
  /// Replaces this device with another one being paired
  /// </summary>
  private async Task ReplaceDevice()
  {
    var _data = GetDataSnapshot();
    ArgumentNullException.ThrowIfNull(_data);

    // CancellationToken.None keeps the replace dialog open even if background work is cancelled.
    // Automatic refresh is switched back on only when the dialog was cancelled.
    var result = await DeviceDialogFactory.OpenReplaceDeviceDialogAsync(_data.DeviceUUID, CancellationToken.None);

    // We assume on a cancel or not that we should resume auto-refresh
    if (result.Cancelled)
    {
      // Request data back
      await SetAutomaticRefreshAsync(true);
    }
  }

  /// <summary>
  /// Copies this device to the target of choice
  /// </summary>
  private async Task CopyDevice()
  {
    var _data = GetDataSnapshot();
    ArgumentNullException.ThrowIfNull(_data);

    await DeviceDialogFactory.OpenCopyDeviceDialogAsync(_data.DeviceUUID, CancellationToken.None);
  }

  private async Task DeleteDevice()
  {
    // show a confirm dialog
    DialogParameters newDialogParameters = new DialogParameters
    {
      Title = "Confirmation",
      PrimaryAction = "OK",
      SecondaryAction = "Cancel",
      TrapFocus = true,
      Modal = true,
      PreventScroll = true
    };

    var dialog = await DialogService.ShowDialogAsync<ConfirmDialog>(new ConfirmModel("Are you sure you want to delete this device?"), newDialogParameters);
    var dialogResult = await dialog.Result;

    if (dialogResult.Cancelled == false)
    {
      // Automatic refresh is turned off before removal, so a refresh event does not refetch a
      // device that no longer exists. The page then leaves for the Displays list.
      await SetAutomaticRefreshAsync(false);
      await deviceServiceV2.RemoveDevicesAsync(new[] { DeviceUUID }, CancellationToken.None);

      Navigation.NavigateTo(eliteNavigationService.GetAreaList("Displays"));
    }
  }

  #endregion Edit/Save/Copy/Delete

  #region Remote operation requests

  /// <summary>
  /// Reboot Device
  /// </summary>
  private async Task RebootDevice()
  {
    // show a confirm dialog
    DialogParameters newDialogParameters = new DialogParameters
    {
      Title = "Confirmation",
      PrimaryAction = "OK",
      SecondaryAction = "Cancel",
      TrapFocus = true,
      Modal = true,
      PreventScroll = true
    };

    var dialog = await DialogService.ShowDialogAsync<ConfirmDialog>(new ConfirmModel("Are you sure you want to reboot your device?"), newDialogParameters);
    var dialogResult = await dialog.Result;

    if (dialogResult.Cancelled == false)
    {
      // The reboot is started but not awaited, so the click handler returns at once. Storing the
      // task in LastRemoteTask lets the task message bar track its progress.
      RemoteRebootTask = RemoteService.RebootHardwareSystemAsync(DeviceUUID, RemoteServiceDefaults.RebootHardwareSystemTimeout, LifetimeCancellationToken);
      LastRemoteTask = RemoteRebootTask;
    }
  }

  /// <summary>
  /// Restart Device
  /// </summary>
  private async Task RestartDevice()
  {
    // show a confirm dialog
    DialogParameters newDialogParameters = new DialogParameters
    {
      Title = "Confirmation",
      PrimaryAction = "OK",
      SecondaryAction = "Cancel",
      TrapFocus = true,
      Modal = true,
      PreventScroll = true
    };

    var dialog = await DialogService.ShowDialogAsync<ConfirmDialog>(new ConfirmModel("Are you sure you want to restart your device?"), newDialogParameters);
    var dialogResult = await dialog.Result;

    if (dialogResult.Cancelled == false)
    {
      // Same pattern as reboot: the task is started without awaiting and tracked through
      // LastRemoteTask.
      RemoteRestartTask = RemoteService.RestartSoftwareAsync(DeviceUUID, RemoteServiceDefaults.RestartSoftwareTimeout, LifetimeCancellationToken);
      LastRemoteTask = RemoteRestartTask;
    }
  }

  /// <summary>
  /// Ping the device
  /// </summary>
  private async Task PingDeviceOnClick()
  {
    // The ping result only feeds the "Device Check" status bar. It is never assigned to
    // LastRemoteTask.
    RemotePingDeviceStatusTask = RemoteService.PingDeviceAsync(DeviceUUID, RemoteServiceDefaults.PingDeviceTimeout, LifetimeCancellationToken);
  }


  /// <summary>
  /// This method requests a new screenshot of the device
  ///   and redraws the screenshot panel
  /// </summary>
  private async Task RefreshScreenshot()
  {
    // The data refetch runs after the screenshot request finishes, whether it succeeded or failed.
    // It is skipped only if the background token is cancelled first.
    RemoteScreenshotTask = RemoteService.AquireNewScreenShotAsync(DeviceUUID, RemoteServiceDefaults.AquireNewScreenShotTimeout, LifetimeCancellationToken)
        .ContinueWith(x => ManualRefreshDataAsync(), LifetimeCancellationToken);
  }

  /// <summary>
  /// This method toggles a device in and out of maintenance mode
  /// </summary>
  private async Task ToggleMaintenance()
  {
    var data = GetDataSnapshot();
    ArgumentNullException.ThrowIfNull(data);
    // Use this as a transistion check
    var isActive = data.DeviceStatus == DeviceStatusV2.Maintenance;

    // show a confirm dialog
    DialogParameters newDialogParameters = new DialogParameters
    {
      Title = "Confirmation",
      PrimaryAction = "Yes",
      SecondaryAction = "Cancel",
      TrapFocus = true,
      Modal = true,
      PreventScroll = true
    };

    var dialog = await DialogService.ShowDialogAsync<ConfirmDialog>(new ConfirmModel("Are you sure you want to toggle maintenance mode?"), newDialogParameters);
    var dialogResult = await dialog.Result;

    if (dialogResult.Cancelled == false)
    {
      // A display in maintenance is checked back (pinged); any other is put into maintenance.
      RemoteMaintTask = ManuallySetMaintenanceMode()
        .ContinueWith(x => ManualRefreshDataAsync(), LifetimeCancellationToken);
    }

  }

  #endregion


  #region Import and Export from Device

  /// <summary>
  /// Open a publish to a device dialog
  /// </summary>
  private async Task UploadToDevice()
  {
    var _data = GetDataSnapshot();
    ArgumentNullException.ThrowIfNull(_data);
    // Publishing requires a known resolution on the device, even though this method does not read
    // it.
    ArgumentNullException.ThrowIfNull(_data.Resolution);

    var result = await DesignPickerDialogFactory.OpenDesignPickerDialogAsync(CancellationToken.None);

    // The picked design is used only when data came back and the dialog was not cancelled.
    if (result.Data != null)
    {
      if (result.Cancelled == false)
      {
        var model = result.Data;
        if (model.DesignCollectionUUID != null)
        {
          // The device is passed as the only target of the publish job list.
          Navigation.NavigateTo(eliteNavigationService.GetDesignPublishJobList(model.DesignCollectionUUID, new[] { DeviceUUID }));
        }
      }
    }
  }

#if OTHER_VERSION // another version, kept out of the build (see README)
  /// <summary>
  /// Import from Device
  /// Navigates to the Import design collection dialog
  /// </summary>
  private async Task ImportFromDevice()
  {
    var device = GetDataSnapshot();
    ArgumentNullException.ThrowIfNull(device);
    ArgumentNullException.ThrowIfNull(device.Resolution);

    // The import target dialog is limited to the device's resolution.
    var dialogResult = await DesignCollectionDialogFactory.OpenImportDesignCollectionTargetDialogAsync(device.Resolution.Uuid);

    if (dialogResult.Cancelled == false)
    {
      Navigation.NavigateTo(eliteNavigationService.GetDeviceImportCollectionFiles(DeviceUUID, dialogResult.Data.UUID));
    }
  }
#endif

  /// <summary>
  /// This method downloads a archive of the active device collection
  ///   It initiates the remote operation in the background and monitors for it using the task progress message bar
  /// </summary>
  private async Task DownloadFromDevice()
  {
    // show a confirm dialog
    DialogParameters newDialogParameters = new DialogParameters
    {
      Title = "Confirmation",
      PrimaryAction = "OK",
      SecondaryAction = "Cancel",
      TrapFocus = true,
      Modal = true,
      PreventScroll = true,
    };

    var dialog = await DialogService.ShowDialogAsync<ConfirmDialog>(new ConfirmModel("Are you sure you want to download this device's collection to your PC?"), newDialogParameters);
    var dialogResult = await dialog.Result;

    if (dialogResult.Cancelled == false)
    {
      // Download progress goes to the hidden download control. The lifetime token cancels the
      // download when the component is disposed.
      RemoteDownloadTask = RemoteService.DownloadCollectionAsync(DeviceUUID, taskProgress => _downloadhiddencontrol.HandleBackgroundProgressChange(taskProgress), RemoteServiceDefaults.DownloadCollectionTimeout, LifetimeCancellationToken);
      // The saved file is named after the device, e.g. UUID "abc" gives "abc.eliteCollection".
      RemoteDownloadTask.ContinueWith((task, obj) => RemoteDownloadOnComplete(task, DeviceUUID + ".eliteCollection"), TaskContinuationOptions.None, LifetimeCancellationToken);
      LastRemoteTask = RemoteDownloadTask;
    };

  }

  #endregion

  #region Menus

  /// <summary>
  /// This method locates a device
  /// </summary>
  /// <param name="duration">
  /// The amount of time to locate the device: if this amount is 0 (TimeSpan.Zero), 
  /// remove the locate operation.
  /// </param>
  private async Task LocateDevice(TimeSpan duration)
  {
    // A duration of TimeSpan.Zero clears an active locate instead of starting one.
    RemoteLocationTask = duration == TimeSpan.Zero
      ? RemoteService.ClearEliteIdentityOverlayAsync(DeviceUUID, RemoteServiceDefaults.ClearEliteIdentityOverlayTimeout, LifetimeCancellationToken)
      : RemoteService.ShowEliteIdentityOverlayAsync(DeviceUUID, duration, RemoteServiceDefaults.ShowEliteIdentityOverlayTimeout, LifetimeCancellationToken);
  }

  private async Task HandleOnLocateMenuChanged(MenuChangeEventArgs args)
  {
    switch (args.Id)
    {
      // Menu ids map to fixed durations of 5, 15 or 240 minutes. "Clear" stops locating, and any
      // other id throws.
      case "Show5":
        await LocateDevice(TimeSpan.FromMinutes(5));
        break;

      case "Show15":
        await LocateDevice(TimeSpan.FromMinutes(15));
        break;

      case "Show240":
        await LocateDevice(TimeSpan.FromMinutes(240));
        break;

      case "Clear":
        await LocateDevice(TimeSpan.Zero);
        break;

      default:
        throw new InvalidOperationException($"Invalid menu item:{args.Id}");
    }
  }

#if OTHER_VERSION // another version, kept out of the build (see README)
  /// <summary>
  /// This method rotates a device by issuing a remote command
  /// </summary>
  private async Task HandleOnRotateMenuChanged(MenuChangeEventArgs args)
  {
    // Null check
    ArgumentNullException.ThrowIfNull(args);
    // Get device
    var device = GetDataSnapshot();
    // Check if device has needed data
    ArgumentNullException.ThrowIfNull(device);
    ArgumentNullException.ThrowIfNull(device.Node);
    ArgumentNullException.ThrowIfNull(device.Node.Settings);
    ArgumentNullException.ThrowIfNull(device.Node.Settings.Resolution);

    // Width and height are computed from the current resolution and the chosen rotation id, only
    // for the confirmation text.
    var width = GetDeviceScreenResWidth(device.Node.Settings.Resolution.Resolution, args.Id);
    var height = GetDeviceScreenResHeight(device.Node.Settings.Resolution.Resolution, args.Id);

    // Set up dialog prompt
    DialogParameters newDialogParameters = new DialogParameters
    {
      Title = "Confirmation",
      PrimaryAction = "OK",
      SecondaryAction = "Cancel",
      TrapFocus = true,
      Modal = true,
      PreventScroll = true
    };

    // show a confirm dialog
    var dialog = await DialogService.ShowDialogAsync<ConfirmDialog>(new ConfirmModel($"Are you sure you want to rotate the device to {(args.Id == "Rotate0" ? "-90" : args.Id == "Rotate90" ? "90" : args.Id == "Rotate180" ? "180" : "0")}? {(args.Id == "Rotate0" || args.Id == "Rotate180" ? $"For someplayers and devices this will change the resolution from {width}x{height} to {height}x{width}." : "")}"), newDialogParameters);
    var dialogResult = await dialog.Result;

    if (dialogResult.Cancelled == false)
    {
      // The confirmation text labels Rotate0 as -90, Rotate90 as 90, Rotate180 as 180 and anything
      // else as 0. The size-swap note, e.g. 1920x1080 to 1080x1920, appears only for Rotate0 and
      // Rotate180.
      var rotationAngle = GetRotationDegrees(args.Id);

      RemoteRotateTask = RemoteService.RotateScreenAsync(DeviceUUID, rotationAngle, RemoteServiceDefaults.RotateScreenTimeout, LifetimeCancellationToken);
    }
  }
#endif

  /*
   * Time Zone
   */
  private async Task HandleOnTimeZoneMenuChanged(string args)
  {
    // Save Value
    RemoteTimeZoneTask = RemoteService.SetTimeZoneAsync(DeviceUUID, args, RemoteServiceDefaults.SetTimeZoneTimeout, LifetimeCancellationToken);
    // The data is refetched after the time zone request ends, whatever its outcome, so the shown
    // zone matches the device.
    RemoteTimeZoneTask.ContinueWith(x =>
    {
      ManualRefreshDataAsync();
    }, LifetimeCancellationToken);
  }

  #endregion

  /// <summary>
  /// This method updates a single device by issuing commands to pull data per subscriptions
  ///   and aquire a new screenshot
  /// </summary>
  private async Task UpdateSingleDevice()
  {
    var data = GetDataSnapshot();
    if (data != null)
    {
      // A device without a subscription UUID gets nothing, not even the time sync.
      if (data.SubscriptionSource == null || string.IsNullOrEmpty(data.SubscriptionSource.SubscriptionUUID))
        return;

      LastRemoteTask = RemoteService.UpdateLocalTimeIfNeededAsync(DeviceUUID, RemoteServiceDefaults.UpdateLocalTimeIfNeededTimeout, LifetimeCancellationToken);
      // Steps run in order: time sync, then live data and a screenshot, then a 5 second wait, then
      // a refetch. The wait gives the new screenshot time to become available before the refetch.
      LastRemoteTask.ContinueWith(y =>
        UpdateDataTaskAsync(data.SubscriptionSource.SubscriptionUUID).ContinueWith(async x =>
        {
          // Wait in case screenshots get updated first
          await Task.Delay(5000);
          await ManualRefreshDataAsync();
        }), LifetimeCancellationToken);
    }
  }

  private async Task UpdateDataTaskAsync(string subscriptionUUID)
  {
    var subscription = await SubscriptionService.GetSubscriptionAsync(subscriptionUUID, LifetimeCancellationToken);
    var token = subscription.SubscriptionAccessToken;
    // If token doesnt exist or no features value is empty then return
    if (string.IsNullOrEmpty(token) || subscription.SubscriptionFeatures.Count == 0)
    {
      return;
    }

    // Weather
    if (subscription.SubscriptionFeatures.Contains(SubscriptionFeatures.Weather))
    {
      // Each feature is fetched and sent in turn. A failure stops the remaining features and the
      // screenshot.
      var data = await LiveDataAPI.GetWeatherDataAsync(token);
      await RemoteService.SendWeatherDataAsync(DeviceUUID, data, RemoteServiceDefaults.SendWeatherDataTimeout, LifetimeCancellationToken);
    }

    // Stocks
    if (subscription.SubscriptionFeatures.Contains(SubscriptionFeatures.Stocks))
    {
      var data = await LiveDataAPI.GetStockDataAsync(token);
      await RemoteService.SendStockDataAsync(DeviceUUID, data, RemoteServiceDefaults.SendStockDataTimeout, LifetimeCancellationToken);
    }

    // News
    if (subscription.SubscriptionFeatures.Contains(SubscriptionFeatures.News))
    {
      var data = await LiveDataAPI.GetNewsDataAsync(token, subscription.NewsFeedType);
      await RemoteService.SendNewsDataAsync(DeviceUUID, data, RemoteServiceDefaults.SendNewsDataTimeout, LifetimeCancellationToken);
    }

    // The screenshot is taken last, so it shows the data just sent.
    await RemoteService.AquireNewScreenShotAsync(DeviceUUID, RemoteServiceDefaults.AquireNewScreenShotTimeout, LifetimeCancellationToken);
  }

  /// <summary>
  /// This method updates a single device by issuing commands to pull data per subscriptions
  ///   and aquire a new screenshot
  /// </summary>
  private async Task SendData(MouseEventArgs args)
  {
    DialogParameters newDialogParameters = new DialogParameters
    {
      Title = "Confirmation",
      PrimaryAction = "Yes",
      SecondaryAction = "Cancel",
      TrapFocus = true,
      Modal = true,
      PreventScroll = true
    };
    var data = GetDataSnapshot();
    // Without a subscription source no dialog is shown and nothing is sent.
    if (data is not null && data.SubscriptionSource is not null)
    {
      var features = new List<string>();
      var subData = await SubscriptionService.GetSubscriptionAsync(data.SubscriptionSource.SubscriptionUUID, CancellationToken.None);
      if (subData.SubscriptionFeatures.Contains(SubscriptionFeatures.Weather))
      {
        features.Add("Weather");
      };
      if (subData.SubscriptionFeatures.Contains(SubscriptionFeatures.Stocks))
      {
        features.Add("Stocks");
      };
      if (subData.SubscriptionFeatures.Contains(SubscriptionFeatures.News))
      {
        features.Add("News");
      };
      // show a confirm dialog
      string message;
      if (subData.SubscriptionFeatures.Any())
      {
        message = $"Send {String.Join(", ", features)} update now? (This will not affect the regular schedule)"; 
      }
      else
      {
        message = "No data features available, check your subscription";
      }
      var dialog = await DialogService.ShowDialogAsync<ConfirmDialog>(new ConfirmModel($"{message}"), newDialogParameters);
      var dialogResult = await dialog.Result;

      if (dialogResult.Cancelled == false)
      {
        // Confirming the "no data features" message still calls UpdateDataTaskAsync. That method
        // returns at once when the feature list is empty.
        var task = UpdateDataTaskAsync(data.SubscriptionSource.SubscriptionUUID);
        RemoteSendDataTask = task;
        LastRemoteTask = RemoteSendDataTask;
        // This is to refresh the message bar as it likes to look for caches
        RemoteSendDataTask.ContinueWith((y, x) =>
        {
          ManualRefreshDataAsync();
        }, TaskContinuationOptions.None, LifetimeCancellationToken);
      }
    }
  }

  /// <summary>
  /// This method synchronises the local time of the device
  ///   and refreshes the displayed data afterwards
  /// </summary>
  private async Task DoSyncTime()
  {
    LastRemoteTask = RemoteService.UpdateLocalTimeIfNeededAsync(DeviceUUID, RemoteServiceDefaults.UpdateLocalTimeIfNeededTimeout, LifetimeCancellationToken);
    // The data is refetched once right after the time sync and again 5 seconds later, in case the
    // screenshot changes meanwhile.
    LastRemoteTask.ContinueWith((x, y) =>
    {
      // Wait in case screenshots get updated first
      Task.Delay(5000).ContinueWith(x => ManualRefreshDataAsync());
      ManualRefreshDataAsync();
      StateHasChanged();
    }, TaskContinuationOptions.None, LifetimeCancellationToken);
  }

  protected override void BuildRenderTree(RenderTreeBuilder builder)
  {
    // The hidden download control is rendered before the loading check, so its reference is
    // captured even while loading. Download progress depends on that reference.
    builder.OpenComponent<DownloadHidden>(0);
    builder.AddComponentReferenceCapture(1, component => _downloadhiddencontrol = (DownloadHidden)component);
    builder.CloseComponent();

    var _data = GetDataSnapshot();
    // While loading, only the progress bar is rendered.
    if (IsLoading)
    {
      builder.OpenComponent<FluentProgress>(2);
      builder.AddComponentParameter(3, "Visible", true);
      builder.CloseComponent();
      return;
    }

    if (_data != null)
    {
      builder.OpenComponent<FluentToolbar>(4);
      builder.AddAttribute(5, "ChildContent", (RenderFragment)(toolbarBuilder => BuildToolbarContent(toolbarBuilder, _data)));
      builder.CloseComponent();

      // Sequence numbers are fixed literals per position, which Blazor's diffing relies on. They
      // must not change between renders or be reused.
      builder.OpenComponent<FluentAccordion>(54);
      builder.AddAttribute(55, "ChildContent", (RenderFragment)(accordionBuilder => BuildAccordionContent(accordionBuilder, _data)));
      builder.CloseComponent();

      builder.OpenComponent<TaskLoadingMessageBar>(198);
      builder.AddComponentParameter(199, "RemoteTask", LastRemoteTask);
      builder.AddComponentParameter(200, "BackgroundProgressDTOs", BackgroundProgressDTOs);
      builder.CloseComponent();

      builder.OpenComponent<RemoteOperationMessageStatusBar>(201);
      builder.AddComponentParameter(202, "RemoteOperationResult", RemotePingDeviceStatusTask);
      builder.AddComponentParameter(203, "Title", "Device Check");
      builder.AddAttribute(204, "SuccessMessage", (RenderFragment)(messageBuilder => messageBuilder.AddContent(205, "Device is On-Line")));
      builder.AddAttribute(206, "FailedMessage", (RenderFragment)(messageBuilder => messageBuilder.AddContent(207, "Device is Off-Line")));
      builder.AddAttribute(208, "RunningMessage", (RenderFragment)(messageBuilder => messageBuilder.AddContent(209, "Checking...")));
      builder.CloseComponent();

      if (_data.IsUnsupportedVersion)
      {
        builder.OpenComponent<FluentMessageBar>(210);
        builder.AddComponentParameter(211, "Title", "Unsupported Version");
        builder.AddComponentParameter(212, "Intent", (MessageIntent?)MessageIntent.Error);
        builder.AddAttribute(213, "ChildContent", (RenderFragment)(messageBuilder => messageBuilder.AddMarkupContent(214, "This device is running an unsupported version of the Elite PI software. Some actions may be unavailable until an update is performed.")));
        builder.CloseComponent();
      }

      builder.AddMarkupContent(215, "<br>");
      builder.OpenComponent<FluentCard>(216);
      builder.AddComponentParameter(217, "Height", "fit-content");
      builder.AddAttribute(218, "ChildContent", (RenderFragment)(cardBuilder => BuildDeviceCardContent(cardBuilder, _data)));
      builder.CloseComponent();

      builder.AddMarkupContent(688, "<br>");
      builder.OpenComponent<FluentTabs>(689);
      builder.AddComponentParameter(690, "Style", "min-height: 300px;");
      builder.AddAttribute(691, "ChildContent", (RenderFragment)(tabsBuilder => BuildTabsContent(tabsBuilder, _data)));
      builder.CloseComponent();
      return;
    }

    // "No Data" is shown when loading has finished but the snapshot is null.
    builder.OpenComponent<FluentLabel>(711);
    builder.AddComponentParameter(712, "Typo", Typography.PageTitle);
    builder.AddAttribute(713, "ChildContent", (RenderFragment)(labelBuilder => labelBuilder.AddContent(714, "No Data")));
    builder.CloseComponent();
  }
}
