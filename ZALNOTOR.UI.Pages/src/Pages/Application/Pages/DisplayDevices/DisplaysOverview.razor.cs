/*
 * Renders the displays overview page, reachable at two routes. It shows a one-item breadcrumb, a
 * heading, and DisplayDevicesOverview, whose graph is expanded unless the expandgraph query value
 * says otherwise.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.FluentUI.AspNetCore.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using ZALNOTOR.UI.Components.Components.Devices;
using ZALNOTOR.UI.Pages.Components;
using ZALNOTOR.UI.Pages.Components.Breadcrumbs;

namespace ZALNOTOR.UI.Pages.Pages.Application.Pages.DisplayDevices;

[Route("/ECM/Displays/Overview")]
[Route("/ECM/Displays")]
[Authorize("Read access for device screens")]
public class DisplaysOverview : ComponentBase
{
    [SupplyParameterFromQuery(Name = "expandgraph")]
    public bool? ExpandGraph { get; set; } = true;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, UIApp.PageTitle("Displays Overview"))));
        builder.CloseComponent();

        builder.OpenElement(3, "div");
        builder.OpenComponent<FluentBreadcrumb>(4);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(crumbs =>
        {
            crumbs.OpenComponent<HomeBreadcrumbItem>(6);
            crumbs.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();

        // These markup strings are inserted as raw HTML without escaping. The heading here is an
        // h1, unlike the h3 used on the collection pages.
        builder.AddMarkupContent(7, "<br>");
        builder.AddMarkupContent(8, "<h1>Displays Overview</h1><br>");

        builder.OpenComponent<DisplayDevicesOverview>(9);
        builder.AddComponentParameter(10, "ExpandGraph", ExpandGraph ?? true);
        builder.CloseComponent();
    }
}
