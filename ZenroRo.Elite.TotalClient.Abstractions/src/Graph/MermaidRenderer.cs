using System.Text;

using ZenroRo.Elite.TotalClient.Abstractions.CommonV2;

namespace ZenroRo.Elite.TotalClient.Abstractions.Graph;

/// <summary>
///     Renders a graph into a StringBuilder (MermaidJS text format), when rendering is complete call ToString on it.
/// </summary>
public class MermaidRenderer
{
	/// <summary>
	///     Renders the header of the graph
	/// </summary>
	/// <param name="sb"></param>
	/// <param name="direction"></param>
	public virtual void RenderHeader(StringBuilder sb, string? direction)
	{
		// Emits the init directive first so every flowchart uses straight (linear) edge curves.
		_ = sb.AppendLine("%%{ init: {'flowchart': { 'curve': 'linear'} }}%%");
		// Without a direction description the chart falls back to left-to-right.
		if (direction == null)
		{
			_ = sb.AppendLine("flowchart LR");
			return;
		}

		_ = sb.AppendLine($"flowchart {direction}");
	}

	/// <summary>
	///     Renders the footer of the graph
	/// </summary>
	/// <param name="sb"></param>
	public virtual void RenderFooter(StringBuilder sb)
	{
	}

	/// <summary>
	///     Renders the graph
	/// </summary>
	/// <param name="graph"></param>
	public virtual void RenderGraph(StringBuilder sb, Graph graph)
	{
		// Sections are emitted in a fixed order: header, nodes, subgraphs, edges, class
		// definitions, footer. Nodes come before subgraphs so a subgraph can list children that
		// are already declared.
		RenderHeader(sb, CEEnumerations.GetEnumDescription(graph.Direction));

		foreach (var node in graph.GetNodes())
		{
			RenderNode(sb, node);
		}

		foreach (var subgraph in graph.GetSubGraphs())
		{
			RenderSubGraph(sb, subgraph);
		}

		foreach (var edge in graph.GetEdges())
		{
			RenderEdge(sb, edge);
		}

		foreach (var cssClassDef in graph.CSSClassDefs)
		{
			AddCSSClass(sb, cssClassDef);
		}

		RenderFooter(sb);
	}

	/// <summary>
	///     Escapes the label of the node, edge or subgraph
	/// </summary>
	/// <param name="text"></param>
	/// <returns></returns>
	public virtual string OnEscapeLableText(string text)
	{
		if (!string.IsNullOrWhiteSpace(text))
		{
			// Double quotes would end the quoted label early, so they become the HTML entity;
			// empty or whitespace-only text renders as an empty label.
			return text.Replace("\"", "&quot;");
		}

		return string.Empty;
	}

	/// <summary>
	///     Renders the CssClass (CSS classes used in MermaidJS, usefull for grouping)
	/// </summary>
	/// <param name="sb"></param>
	/// <param name="classDef"></param>
	public virtual void AddCSSClass(StringBuilder sb, string classDef)
	{
		_ = sb.AppendLine($"classDef {classDef}");
	}

	/// <summary>
	/// Hook run on each node just before it is written; the default returns the node unchanged.
	/// </summary>
	public virtual Func<Node, Node> OnNodeBeforeRender { get; init; } = (x) => x;

	/// <summary>
	///     Renders the node, considers shape, style, css class and clickability
	/// </summary>
	/// <param name="sb"></param>
	/// <param name="node"></param>
	public virtual void RenderNode(StringBuilder sb, Node node)
	{
		node = OnNodeBeforeRender(node);
		// Example: a rectangle node labelled A "x" renders as 'id'["A &quot;x&quot;"].
		_ = sb.AppendLine($"'{node.DiagramUUID}'{node.NodeShape.Start}\"{OnEscapeLableText(node.Label)}\"{node.NodeShape.End}");
		if (!string.IsNullOrWhiteSpace(node.Style))
		{
			_ = sb.AppendLine($"style '{node.DiagramUUID}' {node.Style}");
		}

		if (!string.IsNullOrWhiteSpace(node.CssClass))
		{
			_ = sb.AppendLine($"class '{node.DiagramUUID}' {node.CssClass}");
		}

		if (node.IsClickable)
		{
			// Makes the node call the client-side onClickMermaidNode callback when clicked.
			_ = sb.AppendLine($"click '{node.DiagramUUID}' onClickMermaidNode");
		}
	}

	public virtual Func<Edge, Edge> OnEdgeBeforeRender { get; init; } = (x) => x;

	/// <summary>
	///     Renders the edge considers line shape, arrow shape and label
	/// </summary>
	/// <param name="sb"></param>
	/// <param name="Edge"></param>
	public virtual void RenderEdge(StringBuilder sb, Edge Edge)
	{
		Edge = OnEdgeBeforeRender(Edge);
		// Label is wrapped in pipes only when present, so unlabelled edges get no empty label
		// segment.
		var labelText = string.IsNullOrWhiteSpace(Edge.Label) ? string.Empty : $"|\"{OnEscapeLableText(Edge.Label)}\"|";

		_ = sb.AppendLine($"'{Edge.LNode}' {Edge.ArrowShape.ArrowTail} {Edge.LineShape.Format}{Edge.ArrowShape.ArrowHead}{labelText}'{Edge.RNode}'");
	}

	public virtual Func<SubGraph, SubGraph> OnSubGraphBeforeRender { get; init; } = (x) => x;

	/// <summary>
	///     Renders the subgraph considers shape, style, css class and clickability
	/// </summary>
	/// <param name="sb"></param>
	/// <param name="sg"></param>
	public virtual void RenderSubGraph(StringBuilder sb, SubGraph sg)
	{
		sg = OnSubGraphBeforeRender(sg);
		_ = sb.AppendLine($"subgraph '{sg.DiagramUUID}'[\"{OnEscapeLableText(sg.Label)}\"]");

		// Group subgraphs lay out left-to-right, banks top-to-bottom, collections bottom-to-top,
		// and any other subgraph left-to-right.
		if (sg is GroupSubGraph)
		{
			_ = sb.AppendLine("direction LR");
		}
		else if (sg is BankSubGraph)
		{
			_ = sb.AppendLine("direction TB");
		}
		else if (sg is CollectionSubGraph)
		{
			_ = sb.AppendLine("direction BT");
		}
		else
		{
			_ = sb.AppendLine("direction LR");
		}

		foreach (var child in sg.GetChildren())
		{
			// Children are referenced by id only, so they must have been declared as nodes before
			// this point.
			_ = sb.AppendLine($"'{child.UUID}'");
		}

		_ = sb.AppendLine("end");
		// Style and class lines target the subgraph id and are written after its closing end.
		if (!string.IsNullOrWhiteSpace(sg.Style))
		{
			_ = sb.AppendLine($"style '{sg.DiagramUUID}' {sg.Style}");
		}

		if (!string.IsNullOrWhiteSpace(sg.CssClass))
		{
			_ = sb.AppendLine($"class '{sg.DiagramUUID}' {sg.CssClass}");
		}
	}
}
