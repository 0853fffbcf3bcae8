/*
 * Declares create, update, read, remove and lookup-by-IP calls for ENETs, with an ENETChanged
 * event that carries an array of change records, and the ISimpleRefreshEvent members.
 */
using ZenroRo.Core.Tools.AsyncEvent;
using ZenroRo.Core.Tools.Collections;
using ZenroRo.Elite.TotalClient.Abstractions.ScannerV2;

namespace ZenroRo.Elite.TotalClient.Abstractions.ENETv2;

public interface IENETServiceV2 : ISimpleRefreshEvent
{
    event AsyncEventHandler<ENETChangedEventArgDTO[]> ENETChanged;
    Task<ENETDTOV2> CreateENETAsync(Action<IENETUpdateV2> updateaction, CancellationToken cancellationToken = default);
    Task<ENETDTOV2> UpdateENETAsync(string ENETUUID, Action<IENETUpdateV2> updateaction, CancellationToken cancellationToken = default);
    Task<ENETDTOV2[]> GetENETsAsync(CancellationToken cancellationToken = default);
    Task<ENETDTOV2> GetENETAsync(string ENETUUID, CancellationToken cancellationToken = default);
    Task RemoveENETsAsync(string[] ENETUUID, CancellationToken cancellationToken = default);
    Task<ENETDTOV2> GetENETByIPAsync(string ENETIP, CancellationToken cancellationToken = default);
    /// <summary>
    /// Takes a list of physical addresses and returns a CreateScanJobResponseDTO from the scanner
    /// abstractions rather than ENET records.
    /// </summary>
    Task<CreateScanJobResponseDTO> CreateOrUpdateFromDiscoveryAndScanAsync(ValueList<string> physicalAddresses, CancellationToken cancellationToken = default);
}
