/*
 * Takes ENET change notices, one UUID with its CRUD operation or an array of records; FlushAsync
 * is the only asynchronous member.
 */
using ZenroRo.Elite.TotalClient.Abstractions.CommonV2;

namespace ZenroRo.Elite.TotalClient.Abstractions.ENETv2;

public interface IENETEventPublisherServiceV2
{
    Task FlushAsync(CancellationToken none = default);
    void OnENETChanged(string ENETUUID, CrudOperations crud);
    void OnENETChanged(ENETChangedEventArgDTO[] items, bool WithParentUpdate);
}
