namespace ZenroRo.Elite.TotalClient.Abstractions.Graph;

public record Edge
{
    /// <summary>
    /// Required at construction. Graph keys edges by the ordered (LNode, RNode) pair, so A to B and
    /// B to A are different edges.
    /// </summary>
    public required DiagramUUID LNode
    {
        get
        {
            return lNode;
        }
        init
        {
            lNode = value;
        }
    }
    private readonly DiagramUUID lNode;


    public required DiagramUUID RNode
    {
        get
        {
            return rNode;
        }
        init
        {
            rNode = value;
        }
    }
    private readonly DiagramUUID rNode;



    /// <summary>
    /// Optional text filed for labeling the edge
    /// </summary>
    public string Label
    {
        get
        {
            return label;
        }
        init
        {
            label = value;
        }
    }
    private readonly string label;



    /// <summary>
    /// Optional field for setting the shape of the edge
    /// </summary>
    public LineShape LineShape
    {
        get
        {
            return lineShape;
        }
        init
        {
            lineShape = value;
        }
    }
    private readonly LineShape lineShape;

    /// <summary>
    /// Optional field for setting the shape of the arrow at the end of the edge
    /// </summary>
    public ArrowShape ArrowShape
    {
        get
        {
            return arrowShape;
        }
        init
        {
            arrowShape = value;
        }
    }
    private readonly ArrowShape arrowShape;

    /// <summary>
    /// With no initializer values, an edge is a solid line with an arrow at the finish end. Label
    /// is not set here and stays null unless initialized.
    /// </summary>
    public Edge()
    {
        lineShape = LineShapes.Solid;
        arrowShape = ArrowShapes.ArrowFinish;
    }
}
