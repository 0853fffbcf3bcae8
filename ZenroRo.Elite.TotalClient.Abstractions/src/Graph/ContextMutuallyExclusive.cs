/*
 * Record wrapping a DiagramUUID-to-DiagramUUID dictionary; the constructor starts it empty and an
 * init can swap it. Record equality compares the dictionary by reference, not by its contents.
 */
namespace ZenroRo.Elite.TotalClient.Abstractions.Graph;

public record ContextMutuallyExclusive
{
    public Dictionary<DiagramUUID, DiagramUUID> SubGraphMap
    {
        get
        {
            return subGraphMap;
        }
        init
        {
            subGraphMap = value;
        }
    }
    private readonly Dictionary<DiagramUUID, DiagramUUID> subGraphMap;

    public ContextMutuallyExclusive()
    {
        subGraphMap = new Dictionary<DiagramUUID, DiagramUUID>();
    }
}
