/*
 * A JSON-bound item holding a version range plus a title, message and check result, all as
 * strings. JsonPropertyName pins every key to its PascalCase property name, whatever the
 * serializer's naming policy.
 */
using System.Text.Json.Serialization;

namespace ZALNOTOR.UI.Components.Information;

public class VersionWhiteBlackListItemJson
{
    [JsonPropertyName("VersionMax")] public string VersionMax { get; set; }

    [JsonPropertyName("VersionMin")] public string VersionMin { get; set; }

    [JsonPropertyName("Message")] public string Message { get; set; }

    [JsonPropertyName("Title")] public string Title { get; set; }

    [JsonPropertyName("VersionCheckResult")]
    public string VersionCheckResult { get; set; }

    /// <summary>
    /// Puts all five properties on one line; any null property shows as empty text.
    /// </summary>
    public override string ToString()
    {
        return $"VersionMax: {this.VersionMax}, VersionMin: {this.VersionMin}, Message: {this.Message}, Title {this.Title}, VersionCheckResult: {this.VersionCheckResult}";
    }
}
