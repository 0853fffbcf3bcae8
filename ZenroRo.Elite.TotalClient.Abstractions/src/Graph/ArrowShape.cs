/*
 * Immutable record holding two strings, compared by value: arrow tail and head.
 */
namespace ZenroRo.Elite.TotalClient.Abstractions.Graph
{
    public record ArrowShape(string ArrowTail, string ArrowHead);
}
