/*
 * Response to a device registration that echoes the request and sorts device UUIDs into three
 * lists.
 */
using ZenroRo.Core.Tools.Collections;
using ZenroRo.Elite.TotalClient.Abstractions.CommonV2;
using System.Text.Json.Serialization;

namespace ZenroRo.Elite.TotalClient.Abstractions.ScannerV2
{
    public record ScanRegisterDeviceResponseDTOV2
    {
        /// <summary>
        /// null! only silences the nullable warning; the value stays null until an initializer sets
        /// it.
        /// </summary>
        public ScanRegisterDeviceRequestDTOV2 Request { get; init; } = null!;
        /// <summary>
        /// Each of the three lists starts empty rather than null.
        /// </summary>
        public ValueList<string> ExitingDeviceUUIDs { get; init; } = new();
        public ValueList<string> NewDeviceUUIDs { get; init; } = new();
        public ValueList<string> MissingDeviceUUIDs { get; init; } = new();
    }
}
