using ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;

namespace ZenroRo.ElitePI.DesignerV2;

/// <summary>
/// A media file of a design, named by its virtual path (starting with '~'), and the parameters
/// written after it.
/// </summary>
public record Media
{
    public string Placeholder { get; init; } = string.Empty;

    public ValueListDV2<string> Parameters { get; init; } = new();

    /// <summary>
    /// A media item for the path, with the '~' prefix added when it lacks one; an empty path
    /// stays empty.
    /// </summary>
    public static Media FromVirtualPath(string path) => new()
    {
        Placeholder = string.IsNullOrWhiteSpace(path) || path.StartsWith('~') ? path : "~" + path,
    };

    public static Media CreateFromDTO(MediaDTO dto) => new()
    {
        Placeholder = dto.Placeholder,
        Parameters = dto.Parameters?.ToList() ?? [],
    };

    public MediaDTO AsDTO() => new()
    {
        Placeholder = Placeholder,
        Parameters = Parameters.ToList(),
    };
}
