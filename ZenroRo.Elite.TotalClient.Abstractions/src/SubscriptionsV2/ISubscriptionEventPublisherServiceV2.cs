/*
 * Receives subscription and membership change notices, singly by identifier with a CRUD kind or in
 * batches. Only FlushAsync is awaitable; the notice methods return void.
 */
using ZenroRo.Elite.TotalClient.Abstractions.CommonV2;

namespace ZenroRo.Elite.TotalClient.Abstractions.SubscriptionsV2;


public interface ISubscriptionEventPublisherServiceV2
{
    void OnSubscriptionChanged(string DeviceGroupUUID, CrudOperations crud);
    Task FlushAsync(CancellationToken none = default);
    void OnSubscriptionMembershipChanged(SubscriptionMembershipChangedEventArgDTO[] items);
    void OnSubscriptionChanged(SubscriptionChangedEventArgDTO[] items, bool WithParentUpdate);
}
