namespace ZenroRo.Elite.TotalClient.Abstractions.Graph;

public record DisplayNode : Node
{
    /// <summary>
    /// Label of the edge going into this <see cref="DisplayNode"/>
    /// </summary>
    public string EdgeLabel
    {
        get
        {
            return edgeLabel;
        }
        init
        {
            edgeLabel = value;
        }
    }
    private readonly string edgeLabel;

    /// <summary>
    /// Starts as empty rather than null, so readers can use the label without a null check.
    /// </summary>
    public DisplayNode()
    {
        edgeLabel = string.Empty;
    }
}
