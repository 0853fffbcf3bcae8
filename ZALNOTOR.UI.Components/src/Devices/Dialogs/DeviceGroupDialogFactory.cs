/*
 * Opens the device group dialog in add or edit mode and wraps the dialog's result in a
 * CEDialogResult for the caller. Add mode shows a blank record, while edit mode first loads the
 * group through the service and shows that.
 */
using ZALNOTOR.UI.Components.Components.Common;
using ZenroRo.Elite.TotalClient.Abstractions.GroupsV2;
using Microsoft.FluentUI.AspNetCore.Components;

namespace ZALNOTOR.UI.Components.Components.Devices.Dialogs;

public class DeviceGroupDialogFactory : IDeviceGroupDialogFactory
{
    private IDeviceGroupServiceV2 DeviceGroupService { get; set; }
    private IDialogService DialogService { get; set; }

    public DeviceGroupDialogFactory(IDeviceGroupServiceV2 deviceGroupService, IDialogService dialogService)
    {
        DeviceGroupService = deviceGroupService;
        DialogService = dialogService;
    }
    public async Task<CEDialogResult<DeviceGroupDTOV2>> OpenAddDialogAsync(CancellationToken cancellationToken)
    {
        // PrimaryAction "Add" is the value DeviceGroupDialog.SaveAsync checks to call create
        // instead of update.
        DialogParameters parameters = new DialogParameters()
        {
            Title = "Create Device Group",
            PreventScroll = true,
            PrimaryAction = "Add",
            Modal = false

        };

        var emptyRemoteSupport = new DeviceGroupDTOV2();
        var dialog = await DialogService.ShowDialogAsync<DeviceGroupDTOV2>(typeof(DeviceGroupDialog), emptyRemoteSupport, parameters);
        // Waits until the dialog is closed or cancelled before wrapping the result.
        var result = await dialog.Result;
        return CEDialogResult<DeviceGroupDTOV2>.Create(result);
    }

    public async Task<CEDialogResult<DeviceGroupDTOV2>> OpenEditDialogAsync(string GroupUUID, CancellationToken cancellationToken)
    {
        // The group is fetched before the dialog opens, so a failing lookup throws here and no
        // dialog appears.
        var existing = await DeviceGroupService.GetDeviceGroupAsync(GroupUUID, cancellationToken);
        // Any primary action other than "Add" puts the dialog in update mode, so "Ok" leads to an
        // update of the loaded group.
        DialogParameters parameters = new DialogParameters()
        {
            Title = "Edit Device Group",
            PreventScroll = true,
            PrimaryAction = "Ok",
            Modal = false

        };

        var dialog = await DialogService.ShowDialogAsync<DeviceGroupDTOV2>(typeof(DeviceGroupDialog), existing, parameters);
        var result = await dialog.Result;
        return CEDialogResult<DeviceGroupDTOV2>.Create(result);
    }
}
