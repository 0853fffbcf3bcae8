using ZenroRo.Elite.TotalClient.Abstractions.SubscriptionsV2;
using ZenroRo.Core.Tools.Collections;

namespace ZenroRo.Elite.TotalClient.Abstractions.GroupsV2
{
    /// <summary>
    /// Representation of a device group
    /// </summary>
    public record DeviceGroupDTOV2
    {
        /// <summary>
        /// Notes, colour and device list get defaults here because object initializers may omit
        /// them. Other strings stay null unless set.
        /// </summary>
        public DeviceGroupDTOV2()
        {
            DeviceGroupNotes = string.Empty;
            // A black hex colour is used unless the initializer sets another colour.
            DeviceGroupColor = "#000000";

            // Starts empty rather than null, so callers can enumerate Devices without a null
            // check. ValueList is used in place of a plain list, presumably so record equality
            // compares the device entries.
            Devices = new ValueList<string>();
        }

        /// <summary>
        /// Unique identifier of the group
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
        /// Space where notes can be added about the group
        /// </summary>
        public string DeviceGroupNotes { get; init; }

        /// <summary>
        /// Base HEX that will be used for the color of the group
        /// </summary>
        public string DeviceGroupColor { get; init; }

        /// <summary>
        /// The time when the group was added
        /// </summary>
        public DateTime AddedUTC { get; init; }

        /// <summary>
        /// The last time the group was updated
        /// </summary>
        public DateTime UpdatedUTC { get; init; }

        /// <summary>
        /// Flag whether the group is the default group
        /// </summary>
        public bool DeviceGroupIsDefault { get; init; }

        /// <summary>
        /// List of devices that are associated with this group
        /// </summary>
        public ValueList<string> Devices { get; init; }

        /// <summary>
        /// Unique identifier of the subscription
        /// </summary>
        public string SubscriptionUUID { get; init; }

        /// <summary>
        /// The source of the subscription for the device group
        /// </summary>
        public SubscriptionSourceObjectDTOV2 SubscriptionSource { get; init; }
    }
}
