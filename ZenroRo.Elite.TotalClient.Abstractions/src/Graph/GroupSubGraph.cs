/*
 * SubGraph subtype that only forwards its ContextMutuallyExclusive to the base constructor.
 */
namespace ZenroRo.Elite.TotalClient.Abstractions.Graph;

public record GroupSubGraph : SubGraph
{
    public GroupSubGraph(ContextMutuallyExclusive contextMutuallyExclusive) : base(contextMutuallyExclusive)
    {
    }
}
