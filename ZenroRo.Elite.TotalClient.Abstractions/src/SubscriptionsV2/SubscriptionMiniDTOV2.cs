/*
 * Carries only the UUID, name and code of a subscription as an init-only record.
 */
namespace ZenroRo.Elite.TotalClient.Abstractions.SubscriptionsV2
{
    public record SubscriptionMiniDTOV2()
    {
        public string? SubscriptionUUID { get; init; }
        public string? SubscriptionName { get; init; }
        public string? SubscriptionCode { get; init; }
    }
}
