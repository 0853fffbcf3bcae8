// Stand-in for MermaidJS.Blazor (not served): the page-level host of the diagrams. Diagrams are drawn
// on the server by Mermaider, so there is no browser library to load and it renders nothing.
using Microsoft.AspNetCore.Components;

namespace MermaidJS.Blazor;

/// <summary>
/// Placed once in the layout; the diagrams need no script of their own.
/// </summary>
public class MermaidDiagramService : ComponentBase
{
}
