/*
 * Record carrying one required time zone Id, set at initialization.
 */
using System.Text.Json.Serialization;

namespace ZenroRo.Elite.TotalClient.Abstractions.CommonV2;

public record GetTimeZoneResponseDTO
{
    public required string Id { get; init; }
}
