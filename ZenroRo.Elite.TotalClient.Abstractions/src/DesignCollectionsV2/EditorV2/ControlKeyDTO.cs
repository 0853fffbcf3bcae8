/*
 * Identifies a control by ordinal; Default is ordinal 0, printed as "C Ordinal 0".
 */
namespace ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;

public record ControlKeyDTO(int Ordinal) : IControlKey
{
    public static ControlKeyDTO Default => new ControlKeyDTO(0);
    public override string ToString()
    {
        return $"C Ordinal {Ordinal}";
    }
}
