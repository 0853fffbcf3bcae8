/*
 * Preset LineShape values; each new Edge starts with Solid unless its LineShape is set.
 */
namespace ZenroRo.Elite.TotalClient.Abstractions.Graph;

public static class LineShapes
{
    public static LineShape Solid = new LineShape(Format: "--");
    public static LineShape Dashed = new LineShape(Format: "-.-");
    public static LineShape Thrick = new LineShape(Format: "==");
}
