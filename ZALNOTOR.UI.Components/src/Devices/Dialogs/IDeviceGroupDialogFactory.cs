using ZALNOTOR.UI.Components.Components.Common;
using ZenroRo.Elite.TotalClient.Abstractions.GroupsV2;
using Microsoft.FluentUI.AspNetCore.Components;

namespace ZALNOTOR.UI.Components.Components.Devices.Dialogs;

/// <summary>
/// Opens the dialogs that add and edit device groups.
/// </summary>
public interface IDeviceGroupDialogFactory : ICreateEditDialogFactory<DeviceGroupDTOV2, string>
{
}
