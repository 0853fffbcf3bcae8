/*
 * Copies one source device's settings and design collection onto devices the user selects in a
 * dialog. Each time parameters are set, it loads every device from the device service as the list
 * to pick from. CopySettings and CopyDesign each start one task per selected device and store the
 * combined task in LastRemoteTask, then re-render when it completes. A single cancellation source
 * is created in OnInitializedAsync and shared by every call. It is cancelled when the dialog is
 * saved, cancelled or disposed.
 */
using ZenroRo.Core.Tools.Tasks;
using ZenroRo.Elite.TotalClient.Abstractions.DeviceV2;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using ZenroRo.Elite.TotalClient.Abstractions.RemoteServicesV2;
using ZenroRo.Elite.TotalClient.Abstractions.ScannerV2;
using Microsoft.AspNetCore.Components;
using Microsoft.FluentUI.AspNetCore.Components;
using static Microsoft.FluentUI.AspNetCore.Components.Icons.Filled.Size24;
using static Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size24;

using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ZALNOTOR.UI.Components.Components.Devices.Dialogs;
public partial class CopyDeviceDialog: ComponentBase, IDialogContentComponent<DeviceDTOV2>, IDisposable {

    [Inject] IDeviceServiceV2 _deviceService { get; set; }
    [Inject] IScanningServiceV2 ScanningService { get; set; }

    [Inject] IRemoteServiceV2 RemoteService { get; set; }

    [Inject] public required IEliteNavigationService eliteNavigationService { get; set; }

    [Inject] NavigationManager Navigation { get; set; }

    [Parameter]
    public DeviceDTOV2 Content { get; set; }

    [CascadingParameter]
    public FluentDialog? Dialog { get; set; }

    private IEnumerable<DeviceDTOV2> SelectedItems = [];

    private IQueryable<DeviceDTOV2>? devices { get; set; }

    private Task? LastRemoteTask;

    private FluentWizard wizard;

    private int Value = default;
    private bool copySettings;
    private bool copyDesign;

    private bool wizardFinished;

    /// <summary>
    /// The load and copy methods dereference this with !, so they rely on OnInitializedAsync having
    /// already created it.
    /// </summary>
    private CancellationTokenSource? dialogCancelSource;

    protected override async Task OnInitializedAsync() {
        dialogCancelSource = new CancellationTokenSource();
        await base.OnInitializedAsync();
    }

    protected override async Task OnParametersSetAsync() {
        // The device list reloads on every parameter change, not just the first.
        var dev = await _deviceService.GetDevicesAsync(dialogCancelSource!.Token);
        devices = dev.AsQueryable();

        await base.OnParametersSetAsync();
    }

    private async Task SaveAsync() {
        dialogCancelSource?.Cancel();
        await Dialog!.CloseAsync();
    }

    private async Task CancelAsync() {
        dialogCancelSource?.Cancel();
        await Dialog!.CancelAsync();
    }

    public void Dispose() {
        dialogCancelSource?.Cancel();

    }

    public void CopySettings() {
        List<Task> tasks = [];

        // Suffixes follow selection order, so copying a device named Lobby to three devices names
        // them Lobby_1, Lobby_2 and Lobby_3.
        int suffix = 1;
        foreach (var item in SelectedItems) {
            // The update delegate may run after the loop has moved on, so a per-iteration copy
            // keeps each device's own number.
            var itemSuffix = suffix;
            tasks.Add(_deviceService.UpdateDeviceAsync(item.DeviceUUID, x => {
                x.DeviceNotes = Content.DeviceNotes;
                x.DeviceCode = Content.DeviceCode;
                x.DeviceName = $"{Content.DeviceName}_{itemSuffix}";
                x.DeviceGroupUUID = Content.DeviceGroupUUID;
                // ToArray gives each target its own tag array rather than the source's collection.
                x.DeviceTags = Content.DeviceTags.ToArray();
                x.SubscriptionUUID = Content.OverriddenSubscriptionUUID;
            }, dialogCancelSource!.Token).ContinueWithButThrowFaults(async t => {
                // The time zone is set in the continuation, so it runs after that device's update.
                await RemoteService.SetTimeZoneAsync(item.DeviceUUID, Content.TimeZone.Id, RemoteServiceDefaults.SetTimeZoneTimeout, dialogCancelSource!.Token);
                await InvokeAsync(StateHasChanged);
            }));
            suffix++;
        }

        LastRemoteTask = Task.WhenAll(tasks);
        // ContinueWith runs whether the batch succeeds, faults or is cancelled, so the dialog
        // re-renders in every case.
        LastRemoteTask.ContinueWith(t => {
            return InvokeAsync(StateHasChanged);
        });
    }

    public void CopyDesign() {
        List<Task> tasks = [];

        foreach (var item in SelectedItems) {
            // All publishes start at once and are not awaited here.
            tasks.Add(RemoteService.PublishDesignCollectionToDevicesAsync(item.DeviceUUID, Content.DesignCollectionUUID, RemoteServiceDefaults.PublishDesignCollectionToDevicesTimeout, dialogCancelSource!.Token));
        }

        LastRemoteTask = Task.WhenAll(tasks);
        LastRemoteTask.ContinueWith(t => {
            return InvokeAsync(StateHasChanged);
        });
    }

    public void OnFinishedAsync() {
        wizardFinished = true;
    }
}
