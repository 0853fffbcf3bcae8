/*
 * Holds one subscription as a record of init-only properties: identifiers, token, notes, flags,
 * UTC timestamps, feature strings, tags, devices, device groups and a news feed type. A static
 * class supplies three fixed feature strings.
 */
using System;

using ZenroRo.Core.Tools.Collections;
using ZenroRo.Elite.TotalClient.Abstractions.ElitePlus.LiveData;



namespace ZenroRo.Elite.TotalClient.Abstractions.SubscriptionsV2
{
    public static class SubscriptionFeatures
    {
        public static readonly string Weather = "Weather";
        public static readonly string News = "News";
        /// <summary>
        /// The stored value is the singular "Stock", so comparisons should use this field rather
        /// than the property's name.
        /// </summary>
        public static readonly string Stocks = "Stock";
    }



    public record SubscriptionDTOV2
    {
        /// <summary>
        /// The list backing fields start as empty lists, so a getter returns null only when an
        /// initializer passes null explicitly.
        /// </summary>
        private ValueList<string> _subscriptionFeatures = new();
        private ValueList<string> _subscriptionTags = new();
        private ValueList<string> _devices = new();
        private ValueList<string> _deviceGroups = new();

        public SubscriptionDTOV2() { }



        public string? SubscriptionUUID { get; init; }
        public string? SubscriptionName { get; init; }
        public string? SubscriptionCode { get; init; }
        public string? SubscriptionAccessToken { get; init; }
        public ValueList<string> SubscriptionFeatures { get => _subscriptionFeatures; init => _subscriptionFeatures = value; }
        public string? SubscriptionNotes { get; init; }
        public bool SubscriptionIsDefault { get; init; }
        public bool SubscriptionIsDisabled { get; init; }
        public ValueList<string>? SubscriptionTags { get => _subscriptionTags; init => _subscriptionTags = value; }
        public DateTime AddedUTC { get; init; }
        public DateTime UpdatedUTC { get; init; }

        public ValueList<string>? Devices { get => _devices; init => _devices = value; }
        public ValueList<string>? DeviceGroups { get => _deviceGroups; init => _deviceGroups = value; }
        public NewsFeedType NewsFeedType { get; init; }
    }
}
