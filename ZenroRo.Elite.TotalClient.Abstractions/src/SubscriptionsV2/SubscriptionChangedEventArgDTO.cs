using System;

using ZenroRo.Elite.TotalClient.Abstractions.CommonV2;



namespace ZenroRo.Elite.TotalClient.Abstractions.SubscriptionsV2
{
    /// <summary>
    /// EventArg for when a subscription is changed
    /// </summary>
    public record SubscriptionChangedEventArgDTO(string SubscriptionUUID, CrudOperations Operations)
    {
        /// <summary>
        /// Defaults to creation time in UTC; an initializer can override it, e.g. when replaying an
        /// event.
        /// </summary>
        public DateTime When { get; init; } = DateTime.UtcNow;
    }
}
