/*
 * Builds a device graph, draws it as a Mermaid SVG and opens a details page when a display or ENET
 * node is clicked. Each parameter change clears the output, replaces the cancellation source and
 * sets up a lazy build that runs after the next render. The build fetches the graph, turns it into
 * a Mermaid definition, asks the draw component for the SVG, then renders again. Leaving the page
 * or disposing the component cancels the current source, so a late build stops before it writes
 * any state.
 */
using System.Diagnostics;
using System.Text;
using ZenroRo.Elite.TotalClient.Abstractions.DeviceV2;
using ZenroRo.Elite.TotalClient.Abstractions.Graph;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using MermaidJS.Blazor;

namespace ZALNOTOR.UI.Components.Components.Devices;

public partial class EliteDeviceGraphs : ComponentBase, IDisposable
{

    private bool IsLoading = true;

    [Inject]
    private IGraphService graphService { get; set; }

    private string SvgContent = string.Empty;
    private string Definition = string.Empty;
    private Graph graph = default!;
    private MermaidDiagramDraw mermaidDiagramDraw;
    private readonly string id = Guid.NewGuid().ToString();
    private CancellationTokenSource cancelRender;

    [Parameter]
    public Func<DeviceDTOV2, bool> filter { get; set; } = (x => true);

    private Lazy<Task> buildgraphTask;

    [Inject] private IEliteNavigationService _eliteNavigationService { get; set; }
    [Inject] private NavigationManager navigationManager { get; set; } = default!;

    [Parameter]
    public required bool UseGroups { get; set; }

    [Parameter]
    public string OverlayNavigation { get; set; } = string.Empty;

    protected override void OnInitialized()
    {
        navigationManager.LocationChanged += NavigationManager_LocationChanged;
        base.OnInitialized();
    }

    protected override void OnParametersSet()
    {
        SvgContent = string.Empty;
        Definition = string.Empty;
        IsLoading = true;

        // Lazy starts the build on the first render after this parameter set, and later renders
        // await the same task instead of fetching again.
        buildgraphTask = new(() => BuildGraphAsync());
        // Cancelling the old source makes a build from earlier parameters stop at its next token
        // check, so it never overwrites graph or SvgContent.
        if (cancelRender != null && !cancelRender.IsCancellationRequested)
            cancelRender.Cancel();

        cancelRender = new();

        base.OnParametersSet();
    }

    private void NavigationManager_LocationChanged(object? sender, LocationChangedEventArgs e)
    {
        cancelRender?.Cancel();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (buildgraphTask != null)
            await buildgraphTask.Value;

        await base.OnAfterRenderAsync(firstRender);
    }

    protected async Task BuildGraphAsync()
    {
        var sw = new Stopwatch();
        sw.Start();

        var networkContainment = UseGroups == true ? GraphContainment.Subnets : GraphContainment.Networks;
        // The token is read once, so this build stays tied to the source that was current when it
        // started, even after OnParametersSet replaces cancelRender.
        var token = cancelRender.Token;

        var fetched = await graphService.GetDeviceGraphAsync(filter, networkContainment, token);
        // A check after each await stops a cancelled build from storing stale results.
        if (token.IsCancellationRequested)
            return;
        graph = fetched;

        var sb = new StringBuilder();
        var mr = new MermaidRenderer();
        mr.RenderGraph(sb, graph);
        Definition = sb.ToString();

        var svg = await mermaidDiagramDraw.GetSVG(Definition, token);
        if (token.IsCancellationRequested)
            return;
        SvgContent = svg;

        IsLoading = false;
        sw.Stop();
        // The render this queues calls OnAfterRenderAsync again, which awaits the finished lazy
        // task and does nothing more.
        InvokeAsync(StateHasChanged);
    }

    private void OnClickNode(IDictionary<string, string> keyValuePairs)
    {
        if (!keyValuePairs.TryGetValue("id", out var nodeID)) return;
        // Single quotes around the id are removed, so 'abc' becomes abc before it is compared with
        // DiagramUUID.UUID.
        nodeID = nodeID.Trim('\'');
        if (graph != null)
        {
            var nodes = graph?.GetNodes() ?? [];
            // A display node is chosen before an ENET node with the same id, and a node of any
            // other type leads to no navigation.
            var selectedNode = nodes.Where(n => n is DisplayNode && n.DiagramUUID.UUID == nodeID).FirstOrDefault();
            selectedNode = selectedNode ?? nodes.Where(n => n is ENetNode && n.DiagramUUID.UUID == nodeID).FirstOrDefault();

            if (selectedNode != null)
            {
                if (selectedNode is DisplayNode dn)
                    navigationManager.NavigateTo(_eliteNavigationService.GetAreaDetails("Displays", dn.ModelUUID), false, false);
                else if (selectedNode is ENetNode en)
                    navigationManager.NavigateTo(_eliteNavigationService.GetAreaDetails("ENETs", en.ModelUUID), false, false);
            }
        }
    }

    /// <summary>
    /// Unsubscribing from LocationChanged drops the navigation manager's hold on this component,
    /// and disposedValue makes repeated calls do nothing.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!disposedValue)
        {
            if (disposing)
            {
                cancelRender?.Cancel();
                navigationManager.LocationChanged -= NavigationManager_LocationChanged;
            }

            disposedValue = true;
        }
    }

    private bool disposedValue;

    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }
}
