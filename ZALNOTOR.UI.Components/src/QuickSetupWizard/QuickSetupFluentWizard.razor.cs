/*
 * Drives a quick setup wizard that snapshots device, design collection and grouped-device counts
 * on load, then takes the same counts again when the summary is built, so the page can show what
 * changed. While the wizard runs, the shared items-per-page setting is forced to 8, and the
 * earlier value is written back either when the user leaves through the confirmation prompt or
 * when the wizard finishes. Steps open the scan tool and device group dialogs. Step4 finds the
 * devices added since load and then fills in the ending counts.
 */
using ZALNOTOR.UI.Components.Components.Collections;
using ZALNOTOR.UI.Components.Components.Devices.Dialogs;
using ZALNOTOR.UI.Components.Components.Scans;
using ZenroRo.Elite.TotalClient.Abstractions.DeviceV2;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2;
using ZenroRo.Elite.TotalClient.Abstractions.GroupsV2;
using ZenroRo.Elite.TotalClient.Abstractions.RemoteServicesV2;
using ZenroRo.Elite.TotalClient.Abstractions.NotificationV2;
using ZenroRo.FluentUI.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.Extensions.Logging;
using Microsoft.FluentUI.AspNetCore.Components;

namespace ZALNOTOR.UI.Components.Components.QuickSetupWizard;

public partial class QuickSetupFluentWizard
{
    #region Dependency Injection

    [Inject]
    private IRemoteServiceV2 RemoteService { get; set; } = null!;

    [Inject]
    private IDeviceServiceV2 DeviceService { get; set; } = null!;

   [Inject]
    private IDesignCollectionServiceV2 DesignService { get; set; } = null!;

    [Inject]
    private IDeviceGroupServiceV2 GroupService { get; set; } = null!;

    [Inject]
    private IDesignCollectionServiceV2 CollectionService { get; set; } = null!;

    [Inject]
    private ILogger<CollectionsList> Logger { get; set; } = null!;

    [Inject]
    private IToastService ToastService { get; set; } = null!;

    [Inject]
    private IDialogService DialogService { get; set; } = null!;

    [Inject]
    private INotificationServiceV2 notifications { get; set; } = null!;

    [Inject]
    private IScanToolDialogFactory ScanToolDialogFactory { get; set; } = null!;

    [Inject]
    private IDeviceGroupDialogFactory DeviceGroupDialogFactory { get; set; } = null!;

    [Inject]
    private CEGlobalState CEGlobalState { get; set; } = null!;

    [Inject]
    private NavigationManager Navigation { get; set; } = null!;

    #endregion

    #region Properties

    /// <summary>
    /// Show the wizard (allows us to allow users to go back to it)
    /// </summary>
    [Parameter]
    public bool ShowWizard { get; set; }

    /// <summary>
    /// Starts true and is set to false only by CreateSummary in this class.
    /// </summary>
    public bool lockNavigation = true;

    public bool ENETsRegistering = false;

    // WIZARD
    private FluentWizard? wizard;

    private readonly WizardStepSequence StepSequence = WizardStepSequence.Visited;

    private int Value;

    private readonly Task LastTaskRunning = Task.CompletedTask;

    /// <summary>
    /// We will eventually set this back to the person's preference
    /// </summary>
    private int previousMaxItemsPerPage;

    // SUMMARY INFO
    private string[] startingDevicesUUIDS = Array.Empty<string>();
    /// <summary>
    /// Filled by Step4 with the UUIDs of devices that were not in startingDevicesUUIDS.
    /// </summary>
    private string[] newDevicesUUIDs = Array.Empty<string>();
    private int startingDevices = 0;
    private int endingDevices = 0;
    private int startingDesigns = 0;
    private int endingDesigns = 0;
    /// <summary>
    /// Grouped means not in the default group. For example, 10 devices with 4 in the default group
    /// gives 6.
    /// </summary>
    private int startingGroupedCount = 0;
    private int endingGroupedCount = 0;

    #endregion

    #region Initialization

    /// <summary>
    /// Saves the user's page size before overwriting it, so that OnBeforeInternalNavigation and
    /// OnFinishedAsync can restore it.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // We don't want to confuse the user, so we need the defaults for the things we are making them create.
        previousMaxItemsPerPage = CEGlobalState.ItemsPerPage;

        // We will eventually set this back to the person's preference
        await CEGlobalState.SetItemsPerPageAsync(8);

        // Baseline is taken before any step runs, so devices added by the wizard can later be told
        // apart by UUID.
        var devices = await DeviceService.GetDevicesAsync(CancellationToken.None);
        startingDevices = devices.Count();
        startingDevicesUUIDS = devices.Select(d => d.DeviceUUID).ToArray();
        var designs = await DesignService.GetDesignCollectionsAsync(CancellationToken.None);
        startingDesigns = designs.Count();
        var defaultGroup = await GroupService.GetDefaultDeviceGroupAsync(CancellationToken.None);
        var defaultgroupdevices = devices.Count(d => d.DeviceGroupUUID == defaultGroup?.DeviceGroupUUID);
        // CreateSummary uses the same formula for endingGroupedCount, so the two counts can be
        // compared.
        startingGroupedCount = startingDevices - defaultgroupdevices;
        await base.OnInitializedAsync();
    }
    #endregion

    #region On Navigate methods

    /// <summary>
    /// Convert the action to an asynchronous method
    /// </summary>
    /// <param name="locationChangingContext"></param>
    /// <returns></returns>
    private async Task OnBeforeInternalNavigation(LocationChangingContext locationChangingContext)
    {
        var parameters = new DialogParameters()
        {
            Title = "Confirmation",
            PrimaryAction = "OK",
            SecondaryAction = "Cancel",
            TrapFocus = true,
            Modal = true,
            PreventScroll = true
        };
        // Awaits the user's answer before deciding on the navigation.
        var dialog = await DialogService.ShowDialogAsync<ConfirmDialog>(new ConfirmModel($"Are you sure you want to navigate away? \nInformation you entered may not be saved."), parameters);
        var result = await dialog.Result;

        if (result.Cancelled)
        {
            // Only an explicit cancel keeps the user on the wizard. OK lets the navigation
            // continue.
            locationChangingContext.PreventNavigation();
        }
        // Runs whether or not navigation was prevented, so a cancelled prompt also restores the
        // saved page size while the wizard stays open.
        await CEGlobalState.SetItemsPerPageAsync(previousMaxItemsPerPage);
    }
    #endregion

    #region Steps
    /// <summary>
    /// Takes no action on step changes and returns a completed task.
    /// </summary>
    private Task OnStepChange(FluentWizardStepChangeEventArgs e)
    {
        return Task.CompletedTask;
    }

    /// <summary>
    /// Displays the summary of the wizard
    /// </summary>
    /// <returns></returns>
    private async Task CreateSummary()
    {
        // Cleared here because the summary is the last point of the flow.
        lockNavigation = false;
        // Fetches fresh data rather than reusing Step4's list, so every ending count comes from
        // the same call sequence.
        var devices = await DeviceService.GetDevicesAsync(CancellationToken.None);
        endingDevices = devices.Count();
        var designs = await DesignService.GetDesignCollectionsAsync(CancellationToken.None);
        endingDesigns = designs.Count();
        var defaultGroup = await GroupService.GetDefaultDeviceGroupAsync(CancellationToken.None);
        var defaultgroupdevices = devices.Count(d => d.DeviceGroupUUID == defaultGroup?.DeviceGroupUUID);
        // Example: 12 devices with 3 still in the default group gives 9. Compared with a starting
        // 6, that means three more devices were grouped.
        endingGroupedCount = endingDevices - defaultgroupdevices;
    }
    private async Task OnFinishedAsync()
    {
        // The page size is restored before leaving, because the navigation goes to the root page.
        await CEGlobalState.SetItemsPerPageAsync(previousMaxItemsPerPage);
        Navigation.NavigateTo("/", false, false);
    }

    #endregion

    #region Add ENETs

    private async Task Step1()
    {
        // Completes when the scan tool dialog call returns. Devices registered there are picked up
        // later by Step4.
        await ScanToolDialogFactory.OpenScanToolDialogAsync(CancellationToken.None);
    }

    #endregion

    #region Add a Device Group

    /// <summary>
    /// Opens the add-group dialog so that the new devices can be put into a non-default group.
    /// </summary>
    private async Task Step2()
    {
        // Create a device group
        await DeviceGroupDialogFactory.OpenAddDialogAsync(CancellationToken.None);
    }

    #endregion
 
    private async Task Step4()
    {
        // Re-renders first so the UI updates before the slower service calls start.
        await InvokeAsync(() => StateHasChanged());
        var devices = await DeviceService.GetDevicesAsync(CancellationToken.None);
        // A device counts as new when its UUID was absent at initialization. Devices removed
        // during the wizard simply drop out.
        var newDevices = devices.Where(d => !(startingDevicesUUIDS.Contains(d.DeviceUUID)));
        newDevicesUUIDs = newDevices.Select(d => d.DeviceUUID).ToArray();
        await CreateSummary();
        // Re-renders again so the new UUIDs and ending counts set by CreateSummary appear.
        await InvokeAsync(() => StateHasChanged());
    }
}
