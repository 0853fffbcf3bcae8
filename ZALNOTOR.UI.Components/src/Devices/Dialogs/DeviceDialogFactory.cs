/*
 * Opens the dialogs for an existing device. Each open method fetches the device by its UUID, shows
 * a Fluent UI dialog component with that device as content, waits for the dialog to close, and
 * wraps the returned DialogResult in a CEDialogResult. The three dialogs differ only in their
 * component type, and replace and copy also set a 700px height. Adding is refused with a faulted
 * task instead of a dialog.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using ZALNOTOR.UI.Components.Components.Common;
using ZenroRo.Elite.TotalClient.Abstractions.DeviceV2;
using Microsoft.FluentUI.AspNetCore.Components;

namespace ZALNOTOR.UI.Components.Components.Devices.Dialogs;

public class DeviceDialogFactory : IDeviceDialogFactory, ICreateEditDialogFactory<DeviceDTOV2, string>
{
    /// <summary>
    /// Used only to load the device before a dialog opens; the factory itself never writes devices.
    /// </summary>
    private IDeviceServiceV2 DeviceService { get; set; }
    private IDialogService DialogService { get; set; }

    
    public DeviceDialogFactory(IDeviceServiceV2 deviceService, IDialogService dialogService)
    {
        DeviceService = deviceService;
        DialogService = dialogService;
    }

    /// <summary>
    /// Displays are added by a network scan or by discovery, not through a dialog.
    /// </summary>
    public Task<CEDialogResult<DeviceDTOV2>> OpenAddDialogAsync(CancellationToken cancellationToken) =>
        Task.FromException<CEDialogResult<DeviceDTOV2>>(new NotSupportedException("Displays are added by a network scan."));

    public async Task<CEDialogResult<DeviceDTOV2>> OpenEditDialogAsync(string DeviceUUID, CancellationToken cancellationToken)
    {
        // The token governs only this fetch; once the dialog is shown, nothing here observes it.
        DeviceDTOV2 display = await DeviceService.GetDeviceAsync(DeviceUUID, cancellationToken);

        // Modal = false leaves the page behind the dialog usable while it is open.
        DialogParameters parameters = new()
        {
            Title = "Edit Display Device",
            PreventScroll = true,
            PrimaryAction = "Ok",
            Modal = false,
            Width = "500px",
        };

        // The fetched DTO becomes the dialog's Content parameter; DeviceEditDialog copies it into
        // its own form model, so edits stay off this instance.
        IDialogReference dialog = await DialogService.ShowDialogAsync<DeviceDTOV2>(typeof(DeviceEditDialog), display, parameters);

        // Completes when the dialog is closed or cancelled; on save, DeviceEditDialog closes with
        // the DTO the service returned.
        DialogResult result = await dialog.Result;
        return CEDialogResult<DeviceDTOV2>.Create(result);
    }

    public async Task<CEDialogResult<DeviceDTOV2>> OpenReplaceDeviceDialogAsync(string DeviceUUID, CancellationToken cancellationToken)
    {
        DeviceDTOV2 display = await DeviceService.GetDeviceAsync(DeviceUUID, cancellationToken);

        DialogParameters parameters = new()
        {
            Title = "Edit Display Device",
            PreventScroll = true,
            PrimaryAction = "Ok",
            Modal = false,
            Width = "500px",
            Height = "700px"
        };

        // Same flow as editing, with ReplaceDeviceDialog as the content component.
        IDialogReference dialog = await DialogService.ShowDialogAsync<DeviceDTOV2>(typeof(ReplaceDeviceDialog), display, parameters);

        DialogResult result = await dialog.Result;
        return CEDialogResult<DeviceDTOV2>.Create(result);
    }
    
    public async Task<CEDialogResult<DeviceDTOV2>> OpenCopyDeviceDialogAsync(string DeviceUUID, CancellationToken cancellationToken)
    {
        DeviceDTOV2 device = await DeviceService.GetDeviceAsync(DeviceUUID, cancellationToken);

        DialogParameters parameters = new()
        {
            Title = "Edit Display Device",
            PreventScroll = true,
            PrimaryAction = "Ok",
            Modal = false,
            Width = "500px",
            Height = "700px"
        };

        IDialogReference dialog = await DialogService.ShowDialogAsync<DeviceDTOV2>(typeof(CopyDeviceDialog), device, parameters);
        DialogResult result = await dialog.Result;
        
        return CEDialogResult<DeviceDTOV2>.Create(result);
    }
}
