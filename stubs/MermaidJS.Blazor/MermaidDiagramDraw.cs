// Stand-in for MermaidJS.Blazor (not served): turns a Mermaid definition into SVG with Mermaider.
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
        return Task.Run(() => Mermaider.MermaidRenderer.RenderSvg(def, null), ctToken);
    }
}
