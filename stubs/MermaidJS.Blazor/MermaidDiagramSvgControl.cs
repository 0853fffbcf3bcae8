// Stand-in for MermaidJS.Blazor (not served): shows an SVG diagram and reports the node clicked.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace MermaidJS.Blazor;

/// <summary>
/// Shows <see cref="SvgContent"/>; a click on a node raises <see cref="OnClick"/> with the node's id,
/// as the definition wrote it, under the key "id".
/// </summary>
public class MermaidDiagramSvgControl : ComponentBase, IAsyncDisposable
{
    [Inject]
    private IJSRuntime JSRuntime { get; set; } = default!;

    [Parameter]
    public string? SvgContent { get; set; }

    [Parameter]
    public EventCallback<IDictionary<string, string>> OnClick { get; set; }

    private ElementReference container;
    private IJSObjectReference? module;
    private DotNetObjectReference<MermaidDiagramSvgControl>? selfReference;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "mermaid-diagram");
        builder.AddElementReferenceCapture(2, element => container = element);
        builder.AddMarkupContent(3, SvgContent);
        builder.CloseElement();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            selfReference = DotNetObjectReference.Create(this);
            module = await JSRuntime.InvokeAsync<IJSObjectReference>("import", "./_content/MermaidJS.Blazor/mermaidDiagram.js");
            await module.InvokeVoidAsync("listen", container, selfReference);
        }
    }

    [JSInvokable]
    public Task NodeClickedAsync(string id) => OnClick.InvokeAsync(new Dictionary<string, string> { ["id"] = MermaidDiagramDraw.FromMermaiderId(id) });

    public async ValueTask DisposeAsync()
    {
        if (module is not null)
        {
            try
            {
                await module.DisposeAsync();
            }
            catch (JSDisconnectedException)
            {
            }
        }
        selfReference?.Dispose();
    }
}
