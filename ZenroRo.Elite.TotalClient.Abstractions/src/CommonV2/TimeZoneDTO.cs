/*
 * Serializable time zone description whose JSON property names are pinned to the C# names, so a
 * camelCase naming policy does not rename them.
 */
using System.Text.Json.Serialization;

namespace ZenroRo.Elite.TotalClient.Abstractions.CommonV2;

public record TimeZoneDTO
{
    [JsonPropertyName("Id")]
    public required string Id { get; init; }
    [JsonPropertyName("DisplayName")]
    public required string DisplayName { get; init; }
    [JsonPropertyName("StandardName")]
    public required string StandardName { get; init; }
    [JsonPropertyName("DaylightName")]
    public required string DaylightName { get; init; }
    [JsonPropertyName("SupportsDaylightSavingTime")]
    public bool SupportsDaylightSavingTime { get; init; }
    /// <summary>
    /// Offset from UTC in seconds; when null, the property is omitted from written JSON.
    /// </summary>
    [JsonPropertyName("BaseUtcOffsetSeconds")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public long? BaseUtcOffsetSeconds { get; init; }
}
