using System;

using ZenroRo.Elite.TotalClient.Abstractions.CommonV2;



namespace ZenroRo.Elite.TotalClient.Abstractions.SubscriptionsV2
{
    /// <summary>
    /// EventArg for when the devices or device groups of a subscription change
    /// </summary>
    public record SubscriptionMembershipChangedEventArgDTO(string SubscriptionUUID, string DeviceUUID,
                                                           string DeviceGroupUUID, CrudOperations Operations)
    {
        /// <summary>
        /// Set in UTC when the record is created unless overridden with an init.
        /// </summary>
        public DateTime When { get; init; } = DateTime.UtcNow;
    }
}
