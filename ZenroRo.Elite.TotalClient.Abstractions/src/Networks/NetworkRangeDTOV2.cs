using ZenroRo.Core.Tools.Collections;

namespace ZenroRo.Elite.TotalClient.Abstractions.Networks;

/// <summary>
/// Represents the network range used to find online devices.
/// </summary>
public record NetworkRangeDTOV2 
{
    /// <summary>
    /// An empty range, for the add dialog to fill in.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SetsRequiredMembers]
    public NetworkRangeDTOV2() { }

    /// <summary>
    /// A unique identifier for the network IP range
    /// </summary>
    public required string NetworkRangeUUID { get; init; }

    /// <summary>
    /// A friendly name or description for this network IP range
    /// </summary>
    public required string NetworkRangeName { get; init; }

    /// <summary>
    /// Six character alphanumeric code that identifies the network range. Used in the history.
    /// </summary>
    public required string NetworkRangeCode { get; init; }

    /// <summary>
    /// Notes for the IP ranges, for example, local access point, sales office, Nevada
    /// </summary>
    public required string NetworkRangeNotes { get; init; }

    /// <summary>
    /// If the IP address range should be scanned automatically in the background during normal operations. If disabled, it can still be manually scanned.
    /// </summary>
    public required bool IncludedInAutoScanning { get; init; }

    /// <summary>
    /// If true, automatically determine the IP address range based on the local IP address. No group can have more than one enabled.
    /// </summary>
    public required bool AutoSenseLocalNetork { get; init; }

    /// <summary>
    /// The last address of the range to scan. If AutoSenseLocalNetwork is true, the value set here will be ignored.
    /// </summary>
    public required string IPAddressEndScan { get; init; }

    /// <summary>
    /// The first address of the range to scan. If AutoSenseLocalNetwork is true, the value set here will be ignored.
    /// </summary>
    public required string IPAddressStartScan { get; init; }

    /// <summary>
    /// If true, use the default ports to scan for devices.
    /// </summary>
    public required bool UseDefaultPorts { get; init; }

    /// <summary>
    /// The ports to scan if UseDefaultPorts is false. Multpile ports should be separated by a comma (,)
    /// </summary>
    public required ValueList<ushort> ScanPorts { get; init; } = new();

    /// <summary>
    /// The data and time in UTC that this item was added to the database.
    /// </summary>
    public required DateTime AddedUTC { get; init; }

    /// <summary>
    /// The data and time in UTC that this item was updated in the database.
    /// </summary>
    public required DateTime UpdatedUTC { get; init; }
}
