/*
 * Derives from SubGraph rather than straight from Node, so Graph.Upsert stores it in SubGraphs.
 */
namespace ZenroRo.Elite.TotalClient.Abstractions.Graph;

public record CarNode : SubGraph
{
    public CarNode(ContextMutuallyExclusive contextMutuallyExclusive) : base(contextMutuallyExclusive)
    {

    }
}
