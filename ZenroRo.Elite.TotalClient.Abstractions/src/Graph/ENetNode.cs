/*
 * Record derived from Node that adds no members of its own.
 */
namespace ZenroRo.Elite.TotalClient.Abstractions.Graph;

public record ENetNode : Node;
