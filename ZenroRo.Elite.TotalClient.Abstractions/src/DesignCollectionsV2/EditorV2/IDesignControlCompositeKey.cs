/*
 * Adds a control key to a design key, naming one control.
 */
namespace ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;

public interface IDesignControlCompositeKey : IDesignCompositeKey
{
    ControlKeyDTO ControlKey { get; }
}
