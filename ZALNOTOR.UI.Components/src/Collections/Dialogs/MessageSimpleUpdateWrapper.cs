using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;

namespace ZALNOTOR.UI.Components.Components.Collections.Dialogs;

/// <summary>
/// Utility class to pass required parameters to the simple update dialog.
/// </summary>
public record MessageSimpleUpdateWrapper
{
    /// <summary>
    /// The application identifier.
    /// </summary>
    public string ElitePath { get; init; }

    /// <summary>
    /// The control message identifier.
    /// </summary>
    public IDesignControlMessageCompositeKey Key { get; init; }
}
