/*
 * Immutable record that describes where a named element sits on a design surface, holding its
 * bounds, car number, layer settings and lock and visibility flags; `with` expressions clone it
 * through the protected copy constructor.
 */
using System.Diagnostics.CodeAnalysis;

namespace ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;

public record LocationDTO
{
    /// <summary>
    /// Marked SetsRequiredMembers because it assigns the required Bounds and ElementName, so `with`
    /// and derived copy constructors compile without initializers.
    /// </summary>
    [SetsRequiredMembers]
    protected LocationDTO(LocationDTO original) {
        Bounds = original.Bounds;
        CarNumber = original.CarNumber;
        ElementName = original.ElementName;
        Flags = original.Flags;
        HideLayer = original.HideLayer;
        Layer = original.Layer;
        Locked = original.Locked;
        Visible = original.Visible;

    }
    public LocationDTO() { }

    public required RectDTO Bounds { get; init; }
    public int CarNumber { get; init; }
    public required string ElementName { get; init; }
    /// <summary>
    /// Flags, HideLayer and Layer are nullable, so null stays distinct from zero.
    /// </summary>
    public int? Flags { get; init; }
    public int? HideLayer { get; init; }
    public int? Layer { get; init; }
    public bool Locked { get; init; }
    public bool Visible { get; init; }
}
