/*
 * Contract for a control key that exposes one init-only integer Ordinal.
 */
namespace ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;

public interface IControlKey
{
    int Ordinal { get; init; }
}
