/*
 * Holds a brief device summary of UUID, name, code and status; unset strings stay null.
 */
namespace ZenroRo.Elite.TotalClient.Abstractions.DeviceV2
{
    public record DisplayDeviceMiniDTOV2
    {
        public string DeviceUUID { get; init; }
        public string DeviceName { get; init; }
        public string DeviceCode { get; init; }
        public DeviceStatusV2 DeviceStatus { get; init; }
    }
}
