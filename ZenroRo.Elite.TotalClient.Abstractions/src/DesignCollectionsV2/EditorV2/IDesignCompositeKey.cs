/*
 * Root of the key chain: only a design key.
 */
namespace ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;

public interface IDesignCompositeKey
{
    DesignKeyDTO DesignKey { get; }
}
