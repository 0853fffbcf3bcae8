/*
 * A control record that adds nothing to the base control.
 */
namespace ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;

public record ArrowControlDTOV2 : ControlDTOV2
{
    public ArrowControlDTOV2() { }
}
