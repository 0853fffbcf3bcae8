using ZenroRo.Elite.TotalClient.Abstractions.CommonV2;
using System;

namespace ZenroRo.Elite.TotalClient.Abstractions.DeviceV2
{
    /// <summary>
    /// A record containing the event information about a device.
    /// </summary>
    /// <param name="DisplayDeviceUUID">The unique ID of the device.</param>
    /// <param name="Operations">The changed event <see cref="CrudOperations"/> made to the device.</param>
    public record DeviceChangedEventArgDTO(string DisplayDeviceUUID, CrudOperations Operations)
    {
        /// <summary>
        /// The date and time that the device was changed UTC.
        /// </summary>
        public DateTime When { get; init; } = DateTime.UtcNow;
    }
}
