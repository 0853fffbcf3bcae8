/*
 * Shows a graph of design collections as a clickable Mermaid diagram. OnParametersSet resets the
 * view and queues a lazy build. OnAfterRenderAsync runs that build, which fetches the graph from
 * the graph service, writes it as Mermaid text and turns the text into SVG through the captured
 * MermaidDiagramDraw component. The build must wait for a render, because that component reference
 * only exists after BuildRenderTree has rendered it. Clicking a collection or ENet node navigates
 * to that model's details page.
 */
using System.Diagnostics;
using System.Text;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2;
using ZenroRo.Elite.TotalClient.Abstractions.Graph;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using MermaidJS.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.FluentUI.AspNetCore.Components;

namespace ZALNOTOR.UI.Components.Components.Collections
{
    public class EliteCollectionGraphs : ComponentBase
    {
        [Inject]
        private IGraphService graphService { get; set; }

        [Inject]
        private IEliteNavigationService _eliteNavigationService { get; set; }
        [Inject]
        private NavigationManager navigationManager { get; set; }

        [Parameter]
        public required bool UseGroups { get; set; }

        [Parameter]
        public Func<DesignCollectionDTOV2, bool> filter { get; set; } = x => true;

        [Parameter]
        public string CollectionUUID { get; set; }
        private Graph graph;
        private bool IsLoading = true;
        private string SvgContent = string.Empty;
        private string Definition = string.Empty;

        private MermaidDiagramDraw? mermaidDiagramDraw;
        private readonly string id = Guid.NewGuid().ToString();

        /// <summary>
        /// Each parameter change clears the old diagram, shows the progress ring and replaces the
        /// Lazy, so the next render starts exactly one fresh build.
        /// </summary>
        protected override void OnParametersSet()
        {
            SvgContent = string.Empty;
            Definition = string.Empty;
            IsLoading = true;
            buildgraphTask = new Lazy<Task>(() => BuildGraphAsync());
            base.OnParametersSet();
        }

        private Lazy<Task>? buildgraphTask;
        /// <summary>
        /// Later renders await the same completed Lazy task instead of building again.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (buildgraphTask is not null)
            {
                await buildgraphTask.Value;
            }

            await base.OnAfterRenderAsync(firstRender);
        }

        
        protected async Task BuildGraphAsync()
        {   
            var sw = new Stopwatch();
            sw.Start();
                 GraphContainment gc = GraphContainment.Collections;
                CancellationTokenSource ct_timeout = new CancellationTokenSource();
                graph  =  await graphService.GetCollectionGraphAsync(filter, graphContainment: gc, clt: ct_timeout.Token, startingCollectionUUID: CollectionUUID);

            StringBuilder definitionBuilder = new StringBuilder();
            MermaidRenderer merm = new MermaidRenderer();

            merm.RenderGraph(definitionBuilder, graph);
            Definition = definitionBuilder.ToString();
            // Relies on mermaidDiagramDraw having been captured during an earlier render.
            SvgContent = await mermaidDiagramDraw.GetSVG(Definition, ctToken: ct_timeout.Token);
            IsLoading = false;
                sw.Stop();
                // The re-render replaces the progress ring with the SVG; its OnAfterRenderAsync
                // awaits the finished task and returns at once.
                _ = InvokeAsync(() => StateHasChanged());
        }

        private void OnClickNode(IDictionary<string, string> keyValuePairs)
        {       
                if(!keyValuePairs.TryGetValue("id", out var nodeID))
                {
                    return;
                }
                // Surrounding single quotes are removed, so "'abc'" becomes "abc" before it is
                // compared with DiagramUUID.UUID.
                nodeID = nodeID.Trim('\'');

                if(graph != null)
                {
                     // Only collection and ENet nodes react to clicks; if several share the id,
                     // the first one is used.
                     var n = graph?.GetNodes().Where(n => (n is CollectionNode || n is ENetNode) && n.DiagramUUID.UUID == nodeID).FirstOrDefault();
                     if(n != null)
                     {
                        CollectionNode? cn = n as CollectionNode;
                        if(cn != null)
                        {
                            // Collection nodes open under "DesignLibraries" and ENet nodes under
                            // "ENETs", both by ModelUUID.
                            navigationManager.NavigateTo(_eliteNavigationService.GetAreaDetails("DesignLibraries", cn.ModelUUID));
                        }
                        else
                        {
                            ENetNode? en = n as ENetNode;
                            if(en is not null)
                            {
                                navigationManager.NavigateTo(_eliteNavigationService.GetAreaDetails("ENETs", en.ModelUUID));
                            }
                        }
                     }
                }
            
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Rendered on every pass so that its reference is captured before OnAfterRenderAsync
            // starts the build.
            builder.OpenComponent<MermaidDiagramDraw>(0);
            builder.AddComponentReferenceCapture(1, value => mermaidDiagramDraw = (MermaidDiagramDraw)value);
            builder.CloseComponent();
            if (IsLoading)
            {
                builder.OpenComponent<FluentProgressRing>(2);
                builder.CloseComponent();
            }
            // Always present; its SvgContent stays empty until the build finishes.
            builder.OpenComponent<MermaidDiagramSvgControl>(3);
            builder.AddAttribute(4, "OnClick", EventCallback.Factory.Create<IDictionary<string, string>>(this, OnClickNode));
            builder.AddAttribute(5, "SvgContent", SvgContent);
            builder.CloseComponent();
        }
    }
}
