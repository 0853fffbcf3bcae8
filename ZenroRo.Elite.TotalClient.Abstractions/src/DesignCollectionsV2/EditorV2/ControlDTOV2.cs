/*
 * Describes one editor control: its composite key, name, optional preview media, location,
 * visibility, type and display element.
 */
using ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;

namespace ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;

public record ControlDTOV2 : DesignControlCompositeKeyDTOV2
{
    public ControlDTOV2() { }
    public string Name { get; init; }
    public MediaDTOV2? PreviewMedia { get; init; }
    public RectDTO Location { get; init; }
    public bool IsVisible { get; init; }
    public ControlTypesV2 ControlType { get; init; }
    /// <summary>
    /// DisplayElement is required, so every object initializer must set it.
    /// </summary>
    public required DisplayElementDTO DisplayElement { get; init; }
}
