/*
 * Preset ArrowShape values, each pairing a tail string with a head string; a new Edge starts with
 * ArrowFinish.
 */
namespace ZenroRo.Elite.TotalClient.Abstractions.Graph;

public static class ArrowShapes
{
    public static ArrowShape ArrowFinish = new ArrowShape(ArrowTail: "", ArrowHead: ">");
    public static ArrowShape ArrowBoth = new ArrowShape(ArrowTail: "<", ArrowHead: ">");
    public static ArrowShape OfflineExample = new ArrowShape(ArrowTail: "", ArrowHead: "x");
}
