namespace ZenroRo.Elite.TotalClient.Abstractions.GroupsV2
{
    /// <summary>
    /// A small representation of a device group
    /// </summary>
    public record DeviceGroupMiniDTOV2
    {
        /// <summary>
        /// Unique identifier of the device group
        /// </summary>
        public string DeviceGroupUUID { get; init; }

        /// <summary>
        /// The name that is assigned to the group
        /// </summary>
        public string DeviceGroupName { get; init; }

        /// <summary>
        /// A short form that is associated with the group
        /// </summary>
        public string DeviceGroupCode { get; init; }

        /// <summary>
        /// Base HEX that will be used for the color of the group
        /// </summary>
        public string DeviceGroupColor { get; init; }
    }
}
