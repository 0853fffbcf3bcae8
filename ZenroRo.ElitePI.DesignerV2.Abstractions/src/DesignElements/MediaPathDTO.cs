/*
 * Record holding one required placeholder string, with a factory for a default instance.
 */
using System.Diagnostics.CodeAnalysis;

namespace ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;

public record MediaPathDTO
{
    [SetsRequiredMembers]
    protected MediaPathDTO(MediaPathDTO original) => Placeholder = original.Placeholder;
    public MediaPathDTO() { }
    /// <summary>
    /// Builds a new instance on every access, setting the required Placeholder to an empty string.
    /// </summary>
    public static MediaPathDTO Default => new MediaPathDTO { Placeholder = "" };

    public required string Placeholder { get; init; }
}
