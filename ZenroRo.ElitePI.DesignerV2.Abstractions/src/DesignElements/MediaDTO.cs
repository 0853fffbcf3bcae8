/*
 * Record that pairs a required placeholder string with a list of string parameters, and exposes
 * both through IMediaRO.
 */
using ZenroRo.Core.Tools.Collections;
using ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;
using System.Diagnostics.CodeAnalysis;

namespace ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;

public record MediaDTO : IMediaRO
{
    [SetsRequiredMembers]
    protected MediaDTO(MediaDTO original) {
        Placeholder = original.Placeholder;
        Parameters = original.Parameters;

    }
    /// <summary>
    /// Parameters starts as an empty list, so an object initializer that omits it still yields a
    /// non-null list.
    /// </summary>
    public MediaDTO() { Parameters = new(); }

    public required string Placeholder { get; init; }
    public ValueList<string> Parameters { get; init; }
}
