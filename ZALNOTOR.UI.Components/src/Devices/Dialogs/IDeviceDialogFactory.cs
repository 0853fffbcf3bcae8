/*
 * Declares the device dialogs: add, plus edit, replace or copy of a device identified by a UUID
 * string, each yielding a CEDialogResult of DeviceDTOV2.
 */
using ZALNOTOR.UI.Components.Components.Common;
using ZenroRo.Elite.TotalClient.Abstractions.DeviceV2;
namespace ZALNOTOR.UI.Components.Components.Devices.Dialogs
{
    public interface IDeviceDialogFactory : ICreateEditDialogFactory<DeviceDTOV2, string>
    {
        Task<CEDialogResult<DeviceDTOV2>> OpenReplaceDeviceDialogAsync(string DeviceUUID, CancellationToken cancellationToken);
        Task<CEDialogResult<DeviceDTOV2>> OpenCopyDeviceDialogAsync(string DeviceUUID, CancellationToken cancellationToken);
    }
}
