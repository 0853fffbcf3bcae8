/*
 * Dialog input and result: a device group UUID plus a filter over candidate groups.
 */
using ZenroRo.Elite.TotalClient.Abstractions.GroupsV2;
using Microsoft.FluentUI.AspNetCore.Components;

namespace ZALNOTOR.UI.Components.Components.Misc
{
    public record GroupPickerModel(string GroupUUID, Func<DeviceGroupDTOV2,bool> filter);
}
