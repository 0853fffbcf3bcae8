/*
 * SubGraph subtype whose only code passes its ContextMutuallyExclusive to the base constructor.
 */
namespace ZenroRo.Elite.TotalClient.Abstractions.Graph;

public record BankSubGraph : SubGraph
{
    public BankSubGraph(ContextMutuallyExclusive contextMutuallyExclusive) : base(contextMutuallyExclusive)
    {
    }
}
