namespace ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;

/// <summary>
/// Its only member is Published, so its value is 0.
/// </summary>
public enum CollectionStatusV2
{
    Published,
    // The list filters the collection screens name: published to displays, or the whole library.
    Live = Published,
    Library
}
