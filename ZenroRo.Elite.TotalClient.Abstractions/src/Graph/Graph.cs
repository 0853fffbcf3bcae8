/*
 * Keeps a diagram model in three dictionaries: plain nodes and subgraphs keyed by DiagramUUID, and
 * edges keyed by the ordered (LNode, RNode) pair. Every method holds one private lock while it
 * works. Upsert sends a SubGraph to SubGraphs and any other node to Nodes, replacing an entry with
 * the same key. An edge needs both endpoints present first, and a node can be removed only after
 * its edges are gone, so callers add nodes before edges and remove edges before nodes.
 */
namespace ZenroRo.Elite.TotalClient.Abstractions.Graph;

public class Graph 
{
    /// <summary>
    /// Private lock taken by every method below; reads or writes made straight on the public fields
    /// do not take it.
    /// </summary>
    private readonly object semaphore = new object();

    public Dictionary<DiagramUUID, SubGraph> SubGraphs = new Dictionary<DiagramUUID, SubGraph>();
    public Dictionary<DiagramUUID, Node> Nodes = new Dictionary<DiagramUUID, Node>();
    public Dictionary<(DiagramUUID LNode, DiagramUUID RNode), Edge> GraphEdges = new Dictionary<(DiagramUUID LNode, DiagramUUID RNode), Edge>();

    public FlowchartDirection Direction = FlowchartDirection.TopDown;
    public string[] CSSClassDefs = [];
    
    public void Upsert(Node node)
    {
        lock(semaphore)
        {
            // A SubGraph is never put in Nodes, so an id upserted earlier as a plain node stays in
            // Nodes as well.
            if (node is SubGraph subGraph)
            {
                if (SubGraphs.ContainsKey(subGraph.DiagramUUID))
                {
                    SubGraphs[subGraph.DiagramUUID] = subGraph;
                }
                else
                {
                    SubGraphs.Add(subGraph.DiagramUUID, subGraph);
                }

                return;
            }
            
            if (Nodes.ContainsKey(node.DiagramUUID))
            {
                Nodes[node.DiagramUUID] = node;
                return;
            }

            Nodes.Add(node.DiagramUUID, node);
        }
    }

    public void Upsert(Edge edge)
    {
        lock(semaphore)
        {
            // Either endpoint may be a plain node or a subgraph; for example, an edge from node A
            // into subgraph S is accepted when A is in Nodes and S is in SubGraphs.
            if (!Nodes.ContainsKey(edge.LNode) && !SubGraphs.ContainsKey(edge.LNode))
            {
                throw new Exception("LNode not found in Nodes");
            }

            if (!Nodes.ContainsKey(edge.RNode) && !SubGraphs.ContainsKey(edge.RNode))
            {
                throw new Exception("RNode not found in Nodes");
            }

            if (GraphEdges.ContainsKey(new ValueTuple<DiagramUUID, DiagramUUID>(edge.LNode, edge.RNode)))
            {
                GraphEdges[new ValueTuple<DiagramUUID, DiagramUUID>(edge.LNode, edge.RNode)] = edge;
                return;
            }

            GraphEdges.Add(new ValueTuple<DiagramUUID, DiagramUUID>(edge.LNode, edge.RNode), edge);
        }
    }

    public void Remove(Edge edge)
    {
        lock(semaphore)
        {
            // Removing an absent edge does nothing; only the (LNode, RNode) key is used, so the
            // label and shapes of the passed edge do not matter.
            if (GraphEdges.ContainsKey(new ValueTuple<DiagramUUID, DiagramUUID>(edge.LNode, edge.RNode)))
            {
                GraphEdges.Remove(new ValueTuple<DiagramUUID, DiagramUUID>(edge.LNode, edge.RNode));
            }
        }
    }

    /// <summary>
    /// Throws while any edge still references the id, so edges must be removed first. It also
    /// throws when a node that is not a subgraph has an id that is a key in SubGraphs.
    /// </summary>
    public void Remove(Node node)
    {
        lock(semaphore)
        {
            if (GraphEdges.Keys.Any(x => x.LNode == node.DiagramUUID || x.RNode == node.DiagramUUID))
            {
                throw new Exception("Node is part of an edge");
            }

            if (node is not SubGraph && SubGraphs.ContainsKey(node.DiagramUUID))
            {
                throw new Exception("Node is part of an subgraph");
            }

            // A subgraph is removed only from SubGraphs, and an unknown id is ignored in both
            // branches.
            if (node is SubGraph subGraph)
            {
                if (SubGraphs.ContainsKey(subGraph.DiagramUUID))
                {
                    SubGraphs.Remove(subGraph.DiagramUUID);
                }
                return;
            }

            if (Nodes.ContainsKey(node.DiagramUUID))
            {
                Nodes.Remove(node.DiagramUUID);
            }
        }
    }

    /// <summary>
    /// Each call copies into a new list, so callers get a snapshot that later changes do not
    /// affect. These readers take the lock while copying.
    /// </summary>
    public IReadOnlyList<Node> GetNodes() { lock (semaphore) { return Nodes.Values.ToList().AsReadOnly(); } }
    public IReadOnlyList<Edge> GetEdges() { lock (semaphore) { return GraphEdges.Values.ToList().AsReadOnly(); } }
    public IReadOnlyList<SubGraph> GetSubGraphs() { lock (semaphore) { return SubGraphs.Values.ToList().AsReadOnly(); } }

    /// <summary>
    /// Searches only Nodes, so the id of a subgraph returns null here even though Upsert accepted
    /// it.
    /// </summary>
    public Node? GetNodeOrDefault(DiagramUUID diagramUUID)
    {
        lock (semaphore)
        {
            if (!Nodes.TryGetValue(diagramUUID, out Node? node))
            {
                return null;
            }
            return node;
        }
    }

    /// <summary>
    /// Argument order matters: looking up (B, A) does not find an edge stored under (A, B).
    /// </summary>
    public Edge? GetEdgeOrDefault(DiagramUUID lNode, DiagramUUID rNode)
    {
        lock (semaphore)
        {
            if (!GraphEdges.TryGetValue((lNode,rNode), out Edge? edge))
            {
                return null;
            }
            return edge;
        }
    }
}
