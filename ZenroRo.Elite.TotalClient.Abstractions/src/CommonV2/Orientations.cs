namespace ZenroRo.Elite.TotalClient.Abstractions.CommonV2;

/// <summary>
///     Defines the Orientations.
/// </summary>
public enum Orientations
{
    /// <summary>
    ///     Defines the Portrait.
    /// </summary>
    Portait,

    /// <summary>
    ///     Defines the Landscape.
    /// </summary>
    Landscape,

    /// <summary>
    ///     Defines the Square.
    /// </summary>
    Square,

    Portrait = Portait,

    // Landscape turned upside down.
    Flipped = 3
}
