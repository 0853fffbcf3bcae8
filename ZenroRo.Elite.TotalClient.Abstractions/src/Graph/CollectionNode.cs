/*
 * Record derived from Node that declares no members of its own.
 */
namespace ZenroRo.Elite.TotalClient.Abstractions.Graph;

public record CollectionNode : Node;
