/*
 * Shared node shapes, each a pair of opening and closing bracket strings that MermaidRenderer
 * writes around a node's quoted label.
 */
namespace ZenroRo.Elite.TotalClient.Abstractions.Graph;

public static class NodeShapes
{
	public static NodeShape Rectangle = new(Start: "[", End: "]");

	public static NodeShape RoundEdges = new(Start: "(", End: ")");

	/// <summary>
	/// Example: a node labelled A with this shape renders as 'id'(["A"]).
	/// </summary>
	public static NodeShape StadiumShaped = new(Start: "([", End: "])");
}

public record NodeShape(string Start, string End) { }
