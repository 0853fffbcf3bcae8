// Stand-in for SixLabors.ImageSharp.Drawing (not to use here): the shapes ZenroRo.Drawing draws.
using SkiaSharp;

namespace SixLabors.ImageSharp.Drawing;

/// <summary>
/// A closed outline that can be filled or drawn.
/// </summary>
public interface IPath
{
    SKPath ToSkiaPath();
}

/// <summary>
/// A star centred on (x, y) whose points alternate between the outer and the inner radius.
/// </summary>
public sealed class Star(float x, float y, int prongs, float innerRadii, float outerRadii) : IPath
{
    public SKPath ToSkiaPath()
    {
        var path = new SKPath();
        var corners = prongs * 2;
        for (var i = 0; i < corners; i++)
        {
            var radius = i % 2 == 0 ? outerRadii : innerRadii;
            var angle = Math.PI * i / prongs - Math.PI / 2;
            var point = new SKPoint(x + (float)(radius * Math.Cos(angle)), y + (float)(radius * Math.Sin(angle)));
            if (i == 0) path.MoveTo(point); else path.LineTo(point);
        }
        path.Close();
        return path;
    }
}
