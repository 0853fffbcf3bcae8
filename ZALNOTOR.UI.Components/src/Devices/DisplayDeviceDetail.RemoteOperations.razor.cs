/*
 * Runs remote commands against the one device identified by DeviceUUID, as event handlers of the
 * device detail component. Most handlers store the in-flight task from RemoteService in an
 * operation-specific property, and usually also in LastRemoteTask, so the component can observe it
 * before awaiting it. A finally block then queues StateHasChanged through InvokeAsync, so the view
 * re-renders whether the call completed or threw. Hardware reboot, software restart and software
 * update first ask for confirmation in a modal dialog. Each remote call passes its own timeout
 * from RemoteServiceDefaults and LifetimeCancellationToken.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using ZenroRo.Drawing.Abstractions;
using ZenroRo.Elite.Jobs.Abstractions;
using ZenroRo.Elite.TotalClient.Abstractions.DeviceV2;
using ZenroRo.Elite.TotalClient.Abstractions.Identity;
using ZenroRo.Elite.TotalClient.Abstractions.RemoteServicesV2;
using ZenroRo.FluentUI.Common;
using ZenroRo.Web.Tools.Paint;
using Microsoft.FluentUI.AspNetCore.Components;

namespace ZALNOTOR.UI.Components.Components.Devices;

public partial class DisplayDeviceDetail : DataFetcherComponent<DeviceDTOV2>
{
    /// <summary>
    /// Shows the identity overlay on the device for the given duration; the task is kept in
    /// RemoteLocationTask as well as in LastRemoteTask.
    /// </summary>
    private async Task ShowEliteIdentityOverlay(TimeSpan duration)
    {
        try
        {
            this.RemoteLocationTask = this.RemoteService.ShowEliteIdentityOverlayAsync(this.DeviceUUID, duration,
                RemoteServiceDefaults.ShowEliteIdentityOverlayTimeout, this.LifetimeCancellationToken);
            this.LastRemoteTask = this.RemoteLocationTask;
            await this.RemoteLocationTask;
        }
        finally
        {
            // Runs even when the await throws, so the UI reflects the finished or faulted task
            // while the exception still propagates to the caller.
            this.InvokeAsync(this.StateHasChanged);
        }
    }

    private async Task PingDeviceStatus()
    {
        try
        {
            // Only RemotePingDeviceStatusTask is set here, so LastRemoteTask keeps pointing at
            // whichever operation ran before.
            this.RemotePingDeviceStatusTask = this.RemoteService.PingDeviceAsync(this.DeviceUUID,
                RemoteServiceDefaults.PingDeviceTimeout, this.LifetimeCancellationToken);
            await this.RemotePingDeviceStatusTask;
        }
        finally
        {
            this.InvokeAsync(this.StateHasChanged);
        }
    }

    private async Task RebootHardwareSystem()
    {
        var diag = new DialogParameters()
        {
            Title = "Confirmation",
            PrimaryAction = "Ok",
            SecondaryAction = "Cancel",
            TrapFocus = true,
            Modal = true,
            PreventScroll = true
        };

        // The outer await yields the dialog reference; awaiting its Result waits until the user
        // closes the dialog.
        var result = await (await this.DialogService.ShowDialogAsync<ConfirmDialog>(
            new ConfirmModel("Are you sure you want to Reboot this device?"), diag)).Result;
        // On cancel the method returns before any remote call, so no task property changes and no
        // re-render is queued.
        if (result.Cancelled) return;
        try
        {
            this.RemoteRebootTask = this.RemoteService.RebootHardwareSystemAsync(this.DeviceUUID,
                RemoteServiceDefaults.RebootHardwareSystemTimeout, this.LifetimeCancellationToken);
            this.LastRemoteTask = this.RemoteRebootTask;
            await this.RemoteRebootTask;
        }
        finally
        {
            this.InvokeAsync(this.StateHasChanged);
        }
    }

    private async Task RebootSoftwareSystem()
    {
        var diag = new DialogParameters()
        {
            Title = "Confirmation",
            PrimaryAction = "Ok",
            SecondaryAction = "Cancel",
            TrapFocus = true,
            Modal = true,
            PreventScroll = true
        };

        // Same confirmation flow as the hardware reboot, differing only in the prompt text.
        var result = await (await this.DialogService.ShowDialogAsync<ConfirmDialog>(
            new ConfirmModel("Are you sure you want to restart this device's software?"), diag)).Result;
        if (result.Cancelled) return;
        try
        {
            this.RemoteRestartTask = this.RemoteService.RestartSoftwareAsync(this.DeviceUUID,
                RemoteServiceDefaults.RestartSoftwareTimeout, this.LifetimeCancellationToken);
            this.LastRemoteTask = this.RemoteRestartTask;
            await this.RemoteRestartTask;
        }
        finally
        {
            this.InvokeAsync(this.StateHasChanged);
        }
    }

    private async Task SoftwareUpdate()
    {
        var diag = new DialogParameters()
        {
            Title = "Confirmation",
            PrimaryAction = "Yes",
            SecondaryAction = "Cancel",
            TrapFocus = true,
            Modal = true,
            PreventScroll = true
        };

        // Same confirmation flow as the reboots, but the primary button reads "Yes".
        var result = await (await this.DialogService.ShowDialogAsync<ConfirmDialog>(
            new ConfirmModel("Are you sure you want to update this device's Software?"), diag)).Result;
        if (result.Cancelled) return;
        try
        {
            // Fetching the target version stream happens inside the try, so a failure here still
            // triggers the re-render in finally.
            var stream = await this.DeviceVersionService.GetTargetVersionStreamAsync(this.LifetimeCancellationToken);
            // BgProgress is handed to the service to receive progress while the stream is sent to
            // the device.
            this.RemoteUpdateTask = this.RemoteService.UpdateDeviceSoftwareFromStreamAsync(this.DeviceUUID, stream,
                BgProgress,
                RemoteServiceDefaults.UpdateDeviceSoftwareFromStreamTimeout, this.LifetimeCancellationToken);
            this.LastRemoteTask = this.RemoteUpdateTask;
            await this.RemoteUpdateTask;
        }
        finally
        {
            this.InvokeAsync(this.StateHasChanged);
        }
    }

    private async Task ManuallySetMaintenanceMode()
    {
        var device = this.GetDataSnapshot();
        // Throws when no device data has been loaded yet.
        System.ArgumentNullException.ThrowIfNull(device,
            nameof(device));
        // A device already in Maintenance is pinged rather than switched again, and that ping is
        // tracked in RemoteMaintTask.
        if (device.DeviceStatus == DeviceStatusV2.Maintenance)
        {
            try
            {
                this.RemoteMaintTask = this.RemoteService.PingDeviceAsync(this.DeviceUUID,
                    RemoteServiceDefaults.PingDeviceTimeout, this.LifetimeCancellationToken);
                this.LastRemoteTask = this.RemoteMaintTask;
                await this.RemoteMaintTask;
            }
            finally
            {
                this.InvokeAsync(this.StateHasChanged);
            }
        }
        else
        {
            // Pushes the Maintenance status, then reloads the data so the snapshot shows it; there
            // is no finally here, so an exception from the push skips the refresh.
            await this.EliteAdvService.PushDeviceStatusAsync(this.DeviceUUID, DeviceStatusV2.Maintenance);
            await this.ManualRefreshDataAsync();
        }
    }
    
    private async Task TakeNewScreenshot()
    {
        try
        {
            // Requests a fresh screenshot from the device; the outcome is observed through
            // RemoteScreenshotTask and LastRemoteTask.
            this.RemoteScreenshotTask = this.RemoteService.AquireNewScreenShotAsync(this.DeviceUUID,
                RemoteServiceDefaults.AquireNewScreenShotTimeout, this.LifetimeCancellationToken);
            this.LastRemoteTask = this.RemoteScreenshotTask;
            await this.RemoteScreenshotTask;
        }
        finally
        {
            this.InvokeAsync(this.StateHasChanged);
        }
    }
}
