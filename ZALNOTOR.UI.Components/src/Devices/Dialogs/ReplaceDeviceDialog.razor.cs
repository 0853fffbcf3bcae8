/*
 * Runs a wizard dialog that finds and sets up a replacement for the device passed in as Content.
 * FindReplacements derives two ports from the old device's local address and scans its ENet
 * address on them. It registers the SSH-open ports it finds, then reloads the device list to fill
 * the new and existing candidate lists and preselect one. CopySettings and CopyDesign start
 * chained remote calls against selectedReplacement and keep the latest chain in LastRemoteTask,
 * and GoToNextStep skips copy steps the user did not tick. Every service call uses
 * dialogCancelSource, which is cancelled on save, cancel and dispose.
 */
using ZenroRo.Core.Tools.Tasks;
using ZenroRo.Elite.TotalClient.Abstractions.DeviceV2;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using ZenroRo.Elite.TotalClient.Abstractions.RemoteServicesV2;
using ZenroRo.Elite.TotalClient.Abstractions.ScannerV2;
using Microsoft.AspNetCore.Components;
using Microsoft.FluentUI.AspNetCore.Components;
using Microsoft.FluentUI.AspNetCore.Components.Icons.Regular;

namespace ZALNOTOR.UI.Components.Components.Devices.Dialogs;

public partial class ReplaceDeviceDialog : ComponentBase, IDialogContentComponent<DeviceDTOV2>, IDisposable
{
    [Inject]
    private IDeviceServiceV2 _deviceService { get; set; } = null!;
    [Inject]
    private IScanningServiceV2 ScanningService { get; set; } = null!;

    [Inject]
    private IRemoteServiceV2 RemoteService { get; set; } = null!;

    [Inject]
    public required IEliteNavigationService eliteNavigationService { get; set; } = null!;

    [Inject]
    private NavigationManager Navigation { get; set; } = null!;
    /// <summary>
    /// Overwritten by each CopySettings or CopyDesign call, so it holds only the chain started
    /// last.
    /// </summary>
    private Task? LastRemoteTask = null;

    [Parameter]
    public DeviceDTOV2 Content { get; set; } = null!;

    [CascadingParameter]
    public FluentDialog Dialog { get; set; } = null!;

    private FluentWizard wizard = null!;
    private ZenroRo.Elite.TotalClient.Abstractions.DeviceV2.DeviceDTOV2[] replacementCandidates_New = Array.Empty<DeviceDTOV2>();
    private ZenroRo.Elite.TotalClient.Abstractions.DeviceV2.DeviceDTOV2[] replacementCandidates_Existing = Array.Empty<DeviceDTOV2>();
    /// <summary>
    /// Read by GoToNextStep as the wizard's current step index.
    /// </summary>
    int Value = 0;
    /// <summary>
    /// UUID of the chosen replacement device, or an empty string when the scan produced no
    /// candidates; it is the target of both copy steps and of the final navigation.
    /// </summary>
    string selectedReplacement { get; set; }
    private bool copySettings = false;
    private bool copyDesign = false;
    private bool deleteOnFinish = false;
    private bool wizardFinished = false;
    private bool operationRunning = false;
    /// <summary>
    /// Created in OnInitializedAsync; its token goes to every scan, register and copy call so that
    /// leaving the dialog stops them.
    /// </summary>
    private CancellationTokenSource dialogCancelSource = null!;
    protected override async Task OnInitializedAsync()
    {
        this.dialogCancelSource = new CancellationTokenSource();
        await base.OnInitializedAsync();
    }

    protected override async Task OnParametersSetAsync()
    {
        await base.OnParametersSetAsync();
    }

    private Task SaveAsync()
    {
        if (deleteOnFinish)
        {
            // The removal runs on its own after three seconds with CancellationToken.None, so
            // cancelling the dialog token just below does not stop it, and SaveAsync returns
            // without waiting for it.
            Task.Delay(3000).ContinueWith(t =>
            {
                this._deviceService.RemoveDevicesAsync(new string[] { Content.DeviceUUID }, CancellationToken.None);
            });
        }
        this.dialogCancelSource.Cancel();
        this.Navigation.NavigateTo(this.eliteNavigationService.GetAreaDetails("Displays", selectedReplacement));
        return Task.CompletedTask;
    }
    private async Task CancelAsync()
    {
        this.dialogCancelSource.Cancel();
        await Dialog.CancelAsync();
    }

    public void Dispose( )
    {
        this.dialogCancelSource.Cancel();
    }

    public async void FindReplacements()
    {
        operationRunning = true;
        // Now we have to scan the device...
        var subnetBitField = (ushort)Convert.ToInt32(Content.LocalNet.IPAddress.Split(".")[2]);
        var ports = new ushort[] { (ushort)(5120 + ((subnetBitField - 1) * 2)), (ushort)(5120 + ((subnetBitField - 1) * 2 + 1)) };
        var scanResult = await ScanningService.ScanAsync(Content.ENet.IPAddress, ports, 20, cancellationToken: this.dialogCancelSource.Token);
        // Filter the devices here for existing ports, we don't really need this scan for other stuff so no need to do an additional GET on devices
        var availableDevices_Flat = await this._deviceService.GetDevicesAsync(this.dialogCancelSource.Token);

        // Ports already used by known devices on the scanned address map to their UUIDs; a port
        // with no device gives an empty group, so FirstOrDefault below returns null.
        var availableDevices_Flat_ByPort = availableDevices_Flat.Where(x=>x.ENet.IPAddress == scanResult.IPAddress).ToLookup(x => x.ENet.Port, x => x.DeviceUUID) ;

        var totaleResults = new List<ScanRegisterDeviceResponseDTOV2>();
        // Ports with a device are labelled Reregister with Neutral appearance, and all others are
        // labelled Register with Accent.
        var portsWithRegistrationInfo = scanResult.PortsSSHOpened.Select(x =>
            {
                var registrationText = "Register";
                var deviceUUID = availableDevices_Flat_ByPort[x].FirstOrDefault();
                var regAppearance = Appearance.Accent;
                // existing
                if (deviceUUID != null)
                {
                    registrationText = "Reregister";
                    regAppearance = Appearance.Neutral;
                } 
                return new PortFound(x, scanResult.IPAddress, registrationText, scanResult.PhysicalAddress, regAppearance);
            }).OrderBy(x => x.Port);
        // All ports come from one scan result and share one address pair, so this makes at most
        // one registration call; with no open ports nothing is registered and both candidate lists
        // end up empty.
        foreach (var portGroup in portsWithRegistrationInfo.GroupBy(x => new { x.IPAddress, x.PhysicalAdress }))
        {
            var req = new[]
            {
                new ScanRegisterDeviceRequestDTOV2
                {
                    IPAddress = portGroup.Key.IPAddress,
                    PortsSSHOpened = portGroup.Select(x=>x.Port).ToArray(),
                    PhysicalAddress = portGroup.Key.PhysicalAdress
                }
            };
            var result = await this.ScanningService.RegisterDevicesAsync(req, this.dialogCancelSource.Token);
            totaleResults.AddRange(result);
        }

        // Now let's see if the devices we added are replacement candidates
        availableDevices_Flat = await this._deviceService.GetDevicesAsync(this.dialogCancelSource.Token);
        // The old device is excluded from both lists so it can never be offered as its own
        // replacement.
        replacementCandidates_New = availableDevices_Flat.Where(d => totaleResults.SelectMany(r=>r.NewDeviceUUIDs).Contains(d.DeviceUUID) && d.DeviceUUID != Content.DeviceUUID).ToArray();
        replacementCandidates_Existing = availableDevices_Flat.Where(d => totaleResults.SelectMany(r => r.ExitingDeviceUUIDs).Contains(d.DeviceUUID) && d.DeviceUUID != Content.DeviceUUID).ToArray();
        // Prefers the first new device, then the first existing one, else an empty string.
        this.selectedReplacement = this.replacementCandidates_New.FirstOrDefault()?.DeviceUUID ?? this.replacementCandidates_Existing.FirstOrDefault()?.DeviceUUID ?? string.Empty;
        operationRunning = false;
        // The method is async void, so nothing awaits it; the explicit StateHasChanged renders the
        // results.
        this.StateHasChanged();
    }
    public Task CopySettings()
    {
        // Copies the old device's metadata to the replacement, then renames the old device with an
        // OLD_ prefix, then sets the replacement's time zone; Unwrap makes each step start only
        // after the previous async step has finished.
        this.LastRemoteTask = this._deviceService.UpdateDeviceAsync(selectedReplacement, x =>
        {
            x.DeviceNotes = Content.DeviceNotes;
            x.DeviceCode = Content.DeviceCode;
            x.DeviceName = Content.DeviceName;
            x.DeviceGroupUUID = Content.DeviceGroupUUID;
            // ToArray gives the replacement its own tag array rather than Content's.
            x.DeviceTags = Content.DeviceTags.ToArray();
            x.SubscriptionUUID = Content.OverriddenSubscriptionUUID;
        }, this.dialogCancelSource.Token)
            .ContinueWithButThrowFaults(async t =>
            {
                await this._deviceService.UpdateDeviceAsync(Content.DeviceUUID, x => { x.DeviceName = "OLD_" + Content.DeviceName; }, this.dialogCancelSource.Token);
                // Force a refresh
                await this.InvokeAsync(StateHasChanged);

            }).Unwrap()
            .ContinueWithButThrowFaults(async t =>
            {
                await this.RemoteService.SetTimeZoneAsync(this.selectedReplacement, Content.TimeZone.Id, RemoteServiceDefaults.SetTimeZoneTimeout, this.dialogCancelSource.Token);
                // Force a refresh
                await this.InvokeAsync(StateHasChanged);
            }).Unwrap();
        // ContinueWith runs on any completion, so the view refreshes even when the chain faults or
        // is cancelled.
        this.LastRemoteTask.ContinueWith(t =>
        {
            return InvokeAsync(StateHasChanged);
        });


        // Returns before the chain finishes; progress is visible only through LastRemoteTask and
        // the refreshes.
        return Task.CompletedTask;
    }
    public void CopyDesign()
    {
        // Publishes the old device's design collection to the replacement, then refreshes the
        // view.
        LastRemoteTask = RemoteService.PublishDesignCollectionToDevicesAsync(selectedReplacement, Content.DesignCollectionUUID, RemoteServiceDefaults.PublishDesignCollectionToDevicesTimeout, cancellationToken: dialogCancelSource.Token).ContinueWithButThrowFaults(async t =>
        {
            await this.InvokeAsync(StateHasChanged);
        }).Unwrap();
        this.LastRemoteTask.ContinueWith(t =>
        {
            return InvokeAsync(StateHasChanged);
        });
    }
    public void OnFinishedAsync()
    {
        wizardFinished = true;
    }

    private void GoToNextStep()
    {
        var step = Value;
        // Skip the copy steps that were not selected
        if (step + 1 == 3 && !copySettings)
        {
            step++;
        }
        if (step + 1 == 4 && !copyDesign)
        {
            step++;
        }
        wizard.GoToStepAsync(step + 1, false);
    }

    /// <summary>
    /// One SSH-open port from the scan, with the label and appearance chosen for its registration
    /// button.
    /// </summary>
    private record PortFound(ushort Port, string IPAddress, string RegistrationText, string PhysicalAdress, Appearance RegAppearance) { }
}
