using ZenroRo.Elite.TotalClient.Abstractions.CommonV2;

namespace ZenroRo.Elite.TotalClient.Abstractions.Networks;

/// <summary>
/// Represents a network range changed event argument.
/// </summary>
/// <param name="NetworkRangeUUID">The network range uuid that changed.</param>
/// <param name="Operations">The type of operation that was performed.</param>
public record NetworkRangeChangedEventArgDTO(
    string NetworkRangeUUID,
    CrudOperations Operations)
{
    /// <summary>
    /// Date and time in UTC that the operation occurred.
    /// </summary>
    public DateTime When { get; init; } = DateTime.UtcNow;
}
