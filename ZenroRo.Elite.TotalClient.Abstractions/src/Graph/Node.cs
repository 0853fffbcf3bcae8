namespace ZenroRo.Elite.TotalClient.Abstractions.Graph;

/// <summary>
///     Represents a node in the diagram-graph (leaf)
/// </summary>
/// <remarks>
///     Each node is unique by default (no merge or upsert)
/// </remarks>
public abstract record Node
{
	/// <summary>
	///     The unique identifier of the node in the diagram-graph (GUID/UUID)
	/// </summary>
	public required DiagramUUID DiagramUUID { get; init; }

	/// <summary>
	///     The unique identifier of the model in the diagram-graph (GUID/UUID) for reverse lookups
	/// </summary>
	public required string ModelUUID { get; init; }

	/// <summary>
	///     Gets the label of the node
	/// </summary>
	public required string Label { get; init; }

	/// <summary>
	///     Gets the description of the node
	/// </summary>
	public string Description { get; init; } = string.Empty;

	/// <summary>
	///     The style of the node (inlin mermaid style)
	/// </summary>
	public string Style { get; init; } = string.Empty;

	/// <summary>
	///     The css class of the node (contains many many css properties, better option than style for grouping)
	/// </summary>
	public string CssClass { get; init; } = string.Empty;

	/// <summary>
	///     The node can be clicked and will trigger an event
	/// </summary>
	public bool IsClickable { get; init; } = true;

	/// <summary>
	///     The shape of the node
	/// </summary>
	public NodeShape NodeShape { get; init; } = NodeShapes.RoundEdges;

	/// <summary>
	///     The arrow-tip shape of the node
	/// </summary>
	public required ArrowShape ArrowTip { get; init; }

	/// <summary>
	///     The sort string of the node
	/// </summary>
	public string Sortstring { get; init; } = string.Empty;
}
