/*
 * Init-only record describing a subscription and its source flags (default, inherited from device
 * group or device), with optional group and device UUIDs.
 */
namespace ZenroRo.Elite.TotalClient.Abstractions.SubscriptionsV2
{
    public record SubscriptionSourceObjectDTOV2
    {
        #region Records.

        /// <summary>
        /// Strings default to string.Empty, so initializers that omit them yield empty strings, not
        /// null.
        /// </summary>
        public string SubscriptionUUID { get; init; } = string.Empty;

        public string SubscriptionName { get; init; } = string.Empty;

        public string SubscriptionCode { get; init; } = string.Empty;

        public bool SubscriptionIsDefault { get; init; }

        public bool SubscriptionIsInheritedFromDeviceGroup { get; init; }

        public bool SubscriptionIsInheritedFromDevice { get; init; }

        /// <summary>
        /// Unlike the strings above, stays null unless set.
        /// </summary>
        public string? DeviceGroupUUID { get; init; }

        public string? DeviceUUID { get; init; }



        #endregion
    }
}
