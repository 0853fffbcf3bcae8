/*
 * Receives scan job and scan item change notices, singly or in batches. Only FlushAsync is
 * awaitable.
 */
using ZenroRo.Elite.TotalClient.Abstractions.CommonV2;

namespace ZenroRo.Elite.TotalClient.Abstractions.ScannerV2;


public interface IScanningServiceEventPublisherServiceV2
{
    void OnScanJobChanged(string scanjobUUID, CrudOperations crud);
    Task FlushAsync(CancellationToken none = default);
    void OnScanJobChanged(ScanJobContentChangedEventArgDTO[] items);
    void OnScanJobItemChanged(ScanJobItemContentChangedEventArgDTO[] items, bool WithParentUpdate);
}
