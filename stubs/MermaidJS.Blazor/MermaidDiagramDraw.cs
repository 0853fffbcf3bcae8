// Stand-in for MermaidJS.Blazor (not served): turns a Mermaid definition into SVG with Mermaider.
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Components;

namespace MermaidJS.Blazor;

/// <summary>
/// Draws Mermaid definitions to SVG text.
/// </summary>
public class MermaidDiagramDraw : ComponentBase
{
    public Task<string> GetSVG(string def, CancellationToken ctToken)
    {
        ctToken.ThrowIfCancellationRequested();
        // Mermaider leaves no room between layers for an edge's label; 200 px fits a date and time.
        return Task.Run(() => Mermaider.MermaidRenderer.RenderSvg(ForMermaider(def), new Mermaider.Models.RenderOptions { LayerSpacing = 200 }), ctToken);
    }

    /// <summary>
    /// The definition in the forms Mermaider takes. In labels (double quotes): line breaks as
    /// &lt;br/&gt; and no pictures, which it would print as text. Elsewhere: ids without the single
    /// quotes around them and every character but letters and digits written as _ and its code
    /// (Mermaider splits an id at "/", "." and the like), circle and cross edge heads as arrows,
    /// "&lt; --&gt;" as "&lt;--&gt;". Click lines, which it would draw as nodes, are left out: a
    /// click on a node comes back through <see cref="MermaidDiagramSvgControl"/>.
    /// </summary>
    private static string ForMermaider(string def)
    {
        var text = Regex.Replace(def, "\"[^\"]*\"|[^\"]+", match => match.Value.StartsWith('"')
            ? Regex.Replace(match.Value, "\\r?\\n?<img[^>]*>", "").ReplaceLineEndings("<br/>")
            : Regex.Replace(Regex.Replace(Regex.Replace(match.Value, "(--|-\\.-|==)[ox](?=[|'])", "$1>"), "< (--|-\\.-|==)", "<$1"), "'([^'\\s]+)'", id => Regex.Replace(id.Groups[1].Value, "[^A-Za-z0-9]", c => $"_{(int)c.Value[0]:X4}")));
        return string.Join('\n', text.Split('\n').Where(line => !line.TrimStart().StartsWith("click ")));
    }

    /// <summary>
    /// The id as the definition wrote it, from the one <see cref="ForMermaider"/> gave Mermaider.
    /// </summary>
    internal static string FromMermaiderId(string id) =>
        Regex.Replace(id, "_([0-9A-F]{4})", code => ((char)Convert.ToInt32(code.Groups[1].Value, 16)).ToString());
}
