/*
 * Creates, reads, updates and removes network ranges, and raises an async event with batches of
 * change records. Create and update take a callback that receives the write-only
 * INetworkRangeUpdateV2, so callers can set fields but not read them back. The resulting range
 * comes back as the returned DTO.
 */
using ZenroRo.Core.Tools.AsyncEvent;

namespace ZenroRo.Elite.TotalClient.Abstractions.Networks;

public interface INetworkRangeUpdateV2
{
    string NetworkRangeName { set; }
    string NetworkRangeCode { set; }
    string NetworkRangeNotes { set; }
    bool IncludedInAutoScanning { set; }
    bool AutoSenseLocalNetork { set; }
    string IPAddressEndScan { set; }
    string IPAddressStartScan { set; }
    bool UseDefaultPorts { set; }
    /// <summary>
    /// Ports are ushort, so every value already lies in the 0 to 65535 port range.
    /// </summary>
    ushort[] ScanPorts { set; }
}

public interface INetworkRangeServiceV2 : ISimpleRefreshEvent
{
    event AsyncEventHandler<NetworkRangeChangedEventArgDTO[]> NetworkRangesChanged;

    Task<NetworkRangeDTOV2> CreateNetworkRangeAsync(Action<INetworkRangeUpdateV2> updateaction, CancellationToken cancellationToken = default);
    Task<NetworkRangeDTOV2> UpdateNetworkRangeAsync(string NetworkRangeUUID, Action<INetworkRangeUpdateV2> updateaction, CancellationToken cancellationToken = default);
    Task<NetworkRangeDTOV2[]> GetNetworkRangesAsync(CancellationToken cancellationToken = default);
    Task<NetworkRangeDTOV2> GetNetworkRangeAsync(string NetworkRangeUUID, CancellationToken cancellationToken = default);
    Task RemoveNetworkRangesAsync(string[] NetworkRangeUUID, CancellationToken cancellationToken = default);
}
