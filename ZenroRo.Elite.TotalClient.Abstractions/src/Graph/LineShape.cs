/*
 * Record holding a line-style format string, such as "--" in LineShapes.Solid, with a Deconstruct
 * so it can be unpacked positionally.
 */
namespace ZenroRo.Elite.TotalClient.Abstractions.Graph;

public record LineShape
{
    public LineShape(string Format)
    {
        format = Format;
    }

    public string Format
    {
        get
        {
            return format;
        }
        init
        {
            format = value;
        }
    }
    private readonly string format;

    public void Deconstruct(out string Format)
    {
        Format = this.Format;
    }
}
