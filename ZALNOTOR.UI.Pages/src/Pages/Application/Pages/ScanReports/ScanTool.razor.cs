/*
 * Hosts the manual scan tool at a route whose IP and port segments are both optional. Both values
 * are passed to ScanTool, which is rendered inside ECMErrorBoundary under the named authorization
 * policy.
 */
using ZALNOTOR.UI.Components.Components;
using ZALNOTOR.UI.Components.Components.Scans;
using ZALNOTOR.UI.Pages.Components;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;

namespace ZALNOTOR.UI.Pages.Pages.Application.Pages.ScanReports;

[Route("/ECM/ScanReports/ManualScan/{ip?}/{ports?}")]
[Authorize("Maintenance and Troubleshooting")]
public class ScanToolPage : ComponentBase
{
    /// <summary>
    /// These are null when the URL ends before their segment. Because the segments are positional,
    /// a URL with one extra segment sets only ip, and ports needs an ip segment in front of it.
    /// </summary>
    [Parameter]
    public string? ip { get; set; }
    [Parameter]
    public string? ports { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
        {
            title.AddContent(2, UIApp.PageTitle("Manual Scan"));
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\r\n\r\n");

        builder.OpenComponent<ECMErrorBoundary>(4);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<ScanTool>(6);
            // Both values are passed on as raw strings that may be null, and nothing is parsed on
            // this page.
            content.AddComponentParameter(7, "IPAddress", ip);
            content.AddComponentParameter(8, "Ports", ports);
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
