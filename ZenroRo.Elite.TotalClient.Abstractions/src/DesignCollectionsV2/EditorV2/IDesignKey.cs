/*
 * Identifies a design by collection hash or UUID, and either may be null.
 */
namespace ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;

public interface IDesignKey
{
    string? DesignCollectionHash { get; }
    string? DesignCollectionUUID { get; }
}
