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
        return Task.Run(() => Mermaider.MermaidRenderer.RenderSvg(ForMermaider(def), null), ctToken);
    }

    /// <summary>
    /// The definition in the forms Mermaider takes. In labels (double quotes): line breaks as
    /// &lt;br/&gt; and no pictures, which it would print as text. Elsewhere: ids without the single
    /// quotes around them, circle and cross edge heads as arrows, "&lt; --&gt;" as "&lt;--&gt;".
    /// Click lines, which it would draw as nodes, are left out: a click on a node comes back
    /// through <see cref="MermaidDiagramSvgControl"/>.
    /// </summary>
    private static string ForMermaider(string def)
    {
        var text = Regex.Replace(def, "\"[^\"]*\"|[^\"]+", match => match.Value.StartsWith('"')
            ? Regex.Replace(match.Value, "\\r?\\n?<img[^>]*>", "").ReplaceLineEndings("<br/>")
            : Regex.Replace(Regex.Replace(Regex.Replace(match.Value, "(--|-\\.-|==)[ox](?=[|'])", "$1>"), "< (--|-\\.-|==)", "<$1"), "'([^'\\s]+)'", "$1"));
        return string.Join('\n', text.Split('\n').Where(line => !line.TrimStart().StartsWith("click ")));
    }
}
