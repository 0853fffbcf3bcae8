using System.Globalization;

namespace ZenroRo.ElitePI.DesignerV2;

/// <summary>
/// One <c>key=value</c> line of a section. Keys keep their case; values keep their quotes.
/// </summary>
public record IniItem(string Name, string Value)
{
    public string keyName => Name;

    public string keyValue => Value;
}

/// <summary>
/// One <c>[name]</c> section of a design file with its lines in file order. Keys are matched without
/// regard to case.
/// </summary>
public class IniSection
{
    private static readonly string[] ExternalMediaPrefixes = ["~LiveVideo", "~StreamingVideo"];

    public string SectionName { get; set; } = string.Empty;

    public List<IniItem> Items { get; } = [];

    public IReadOnlyList<IniItem> GetItemNameAndValues() => Items;

    private IniItem? Find(string key)
    {
        var found = Items.Where(x => string.Equals(x.Name, key, StringComparison.OrdinalIgnoreCase)).ToList();
        if (found.Count > 1)
        {
            throw new InvalidOperationException($"Key '{key}' appears {found.Count} times in section [{SectionName}]");
        }
        return found.SingleOrDefault();
    }

    /// <summary>
    /// Removes one pair of surrounding double quotes.
    /// </summary>
    public static string Unquote(string value) =>
        value.Length >= 2 && value.StartsWith('"') && value.EndsWith('"') ? value[1..^1] : value;

    public string GetValueAsRawStringSingle(string key) =>
        Find(key)?.Value ?? throw new KeyNotFoundException($"Key '{key}' is missing in section [{SectionName}]");

    public string? GetValueAsRawStringSingleOrDefault(string key, string? defaultValue = null) =>
        Find(key)?.Value ?? defaultValue;

    public string GetValueAsTextSingle(string key) => Unquote(GetValueAsRawStringSingle(key));

    public string? GetValueAsTextSingleOrDefault(string key, string? defaultValue) =>
        Find(key) is { } item ? Unquote(item.Value) : defaultValue;

    public int GetValueAsInt32SingleOrDefault(string key, int defaultValue) =>
        Find(key) is { } item && int.TryParse(Unquote(item.Value).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : defaultValue;

    public bool GetValueAsBooleanSingleOrDefault(string key, bool defaultValue) =>
        Find(key) is { } item && TryParseBoolean(Unquote(item.Value), out var value) ? value : defaultValue;

    /// <summary>
    /// The value is a count of milliseconds.
    /// </summary>
    public TimeSpan GetValueAsTimeSpanSingleOrDefault(string key, TimeSpan defaultValue) =>
        Find(key) is { } item && int.TryParse(Unquote(item.Value).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value)
            ? TimeSpan.FromMilliseconds(value)
            : defaultValue;

    /// <summary>
    /// A boolean value (1/0 or true/false) as 1 or 0.
    /// </summary>
    public int GetValueAsInt32FromBooleanSingle(string key) =>
        TryParseBoolean(GetValueAsTextSingle(key), out var value)
            ? (value ? 1 : 0)
            : throw new FormatException($"Key '{key}' in section [{SectionName}] is not a boolean");

    /// <summary>
    /// The section's lines as <c>key=value</c>, leaving out each line that one of the functions
    /// matches.
    /// </summary>
    public IReadOnlyList<string> GetSectionLineItems(Func<string, bool>[] omitfuncs) =>
        Items.Select(x => $"{x.Name}={x.Value}").Where(line => !omitfuncs.Any(omit => omit(line))).ToList();

    /// <summary>
    /// The media files the section's values name: values starting with <c>~</c>, other than live and
    /// streamed video, which name no file.
    /// </summary>
    public IReadOnlyList<string> GetSectionReferencedFilePaths() => GetSectionReferencedFilePathsWithFilter(_ => true);

    /// <summary>
    /// As <see cref="GetSectionReferencedFilePaths"/>, for the <c>key=value</c> lines the filter keeps.
    /// </summary>
    public IReadOnlyList<string> GetSectionReferencedFilePathsWithFilter(Func<string, bool> filter) =>
        Items.Where(x => filter($"{x.Name}={x.Value}"))
            .Select(x => Unquote(x.Value).Trim())
            .Where(x => x.StartsWith('~') && x.Length > 1)
            .Where(NamesFile)
            .Distinct()
            .ToList();

    /// <summary>
    /// Whether a media placeholder names a file: live and streamed video name none.
    /// </summary>
    public static bool NamesFile(string placeholder) =>
        !ExternalMediaPrefixes.Any(prefix => placeholder.StartsWith(prefix, StringComparison.OrdinalIgnoreCase));

    private static bool TryParseBoolean(string text, out bool value)
    {
        text = text.Trim();
        if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var number))
        {
            value = number != 0;
            return true;
        }
        return bool.TryParse(text, out value);
    }
}
