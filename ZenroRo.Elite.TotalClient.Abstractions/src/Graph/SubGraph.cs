namespace ZenroRo.Elite.TotalClient.Abstractions.Graph;

public record SubGraph : Node
{
	private readonly ContextMutuallyExclusive contextMUTEX;
	private readonly HashSet<DiagramUUID> nodes = [];
	private readonly object semaphore = new();

	public SubGraph(ContextMutuallyExclusive contextMutuallyExclusive)
	{
		// The shared context is required because node-to-subgraph ownership is checked across all
		// subgraphs.
		contextMUTEX = contextMutuallyExclusive ?? throw new ArgumentNullException(nameof(contextMutuallyExclusive));
	}

	/// <summary>
	///     Upserts a node in the subgraph, (unique constraint, an Exception will be thrown if the node already exists in another subgraph)
	/// </summary>
	public void Upsert(DiagramUUID uuid)
	{
		lock (semaphore)
		{
			// A node already mapped to a different subgraph is rejected, keeping each node in at
			// most one subgraph.
			if (contextMUTEX.SubGraphMap.TryGetValue(uuid, out var subgraphUUID) && subgraphUUID != DiagramUUID)
			{
				throw new Exception($"Node already exists in another subgraph {subgraphUUID}");
			}

			if (!nodes.Contains(uuid))
			{
				// The local set and the shared SubGraphMap entry are both updated here.
				_ = nodes.Add(uuid);
				contextMUTEX.SubGraphMap[uuid] = DiagramUUID;
			}
		}
	}

	/// <summary>
	///     Removes a node from the subgraph - Only if the node is child of this subgraph!
	/// </summary>
	/// <param name="uuid"></param>
	public void Remove(DiagramUUID uuid)
	{
		lock (semaphore)
		{
			if (nodes.Contains(uuid))
			{
				_ = nodes.Remove(uuid);
			}

			// The shared map entry is cleared only when it points to this subgraph, so another
			// subgraph's ownership is kept.
			if (contextMUTEX.SubGraphMap.TryGetValue(uuid, out var subgraphUUID) && subgraphUUID == DiagramUUID)
			{
				_ = contextMUTEX.SubGraphMap.Remove(uuid);
			}
		}
	}

	/// <summary>
	///     Gets all the child nodes in the subgraph
	/// </summary>
	public IReadOnlyList<DiagramUUID> GetChildren() => nodes.ToList().AsReadOnly();

	/// <summary>
	///     Determines if the subgraph contains a node
	/// </summary>
	/// <param name="diagramUUID"></param>
	/// <returns></returns>
	public bool Contains(DiagramUUID diagramUUID) => nodes.Contains(diagramUUID);
}
