/*
 * Record wrapping an identifier string. NewUUID fills it from a fresh Guid, and ToString returns
 * the bare string. Record equality compares that string by value, which lets Graph use these as
 * dictionary keys.
 */
namespace ZenroRo.Elite.TotalClient.Abstractions.Graph;

/// <summary>
/// String that is a valid identifier for diagrams.
/// </summary>
public record DiagramUUID
{
    public string UUID
    {
        get
        {
            return uUID;
        }
        init
        {
            uUID = value;
        }
    }
    private readonly string uUID;


    public DiagramUUID(string UUID)
    {
        uUID = UUID;
    }

    public static DiagramUUID NewUUID() => new DiagramUUID(Guid.NewGuid().ToString());

    public override string ToString() => UUID;

    public void Deconstruct(out string UUID)
    {
        UUID = this.UUID;
    }
}
