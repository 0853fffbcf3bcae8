/*
 * Deepest key level: design, control and message keys together address one message.
 */
namespace ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;

public interface IDesignControlMessageCompositeKey : IDesignControlCompositeKey
{
    MessageKeyDTO MessageKey { get; }
}
