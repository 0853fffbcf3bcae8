/*
 * SubGraph subtype that adds nothing beyond passing its ContextMutuallyExclusive to the base.
 */
namespace ZenroRo.Elite.TotalClient.Abstractions.Graph;

public record CollectionSubGraph : SubGraph
{
    public CollectionSubGraph(ContextMutuallyExclusive contextMutuallyExclusive) : base(contextMutuallyExclusive)
    {

    }
}
