/*
 * Event data naming a design and a file type that isn't supported.
 */
namespace ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2;

public class DesignCollectionUnsupportedTypeEventArg : EventArgs
{
    public string fileType { get; set; }
    public string designUUID { get; set; }
}
