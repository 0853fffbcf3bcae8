/*
 * Receives network range change notices, either one by identifier and CRUD kind or in batches.
 * Only FlushAsync is awaitable; the notice methods return void.
 */
using ZenroRo.Elite.TotalClient.Abstractions.CommonV2;

namespace ZenroRo.Elite.TotalClient.Abstractions.Networks;


public interface INetworkRangeEventPublisherServiceV2
{
    Task FlushAsync(CancellationToken none = default);
    void OnNetworkRangeChanged(string NetworkRangeUUID, CrudOperations crud);
    void OnNetworkRangesChanged(NetworkRangeChangedEventArgDTO[] items, bool WithParentUpdate);
}
