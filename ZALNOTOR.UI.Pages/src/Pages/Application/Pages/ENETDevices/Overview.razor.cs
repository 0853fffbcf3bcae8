/*
 * Renders the ENET devices landing page under two paths. It shows a title, a breadcrumb holding
 * only the home crumb, a static heading and the ENETOverviewComponent below it.
 */
using ZALNOTOR.UI.Components.Components.ENETs;
using ZALNOTOR.UI.Pages.Components;
using ZALNOTOR.UI.Pages.Components.Breadcrumbs;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;

namespace ZALNOTOR.UI.Pages.Pages.Application.Pages.ENETDevices;

/// <summary>
/// Both routes render the same component, so /ECM/ENETs is a short form of /ECM/ENETs/Overview.
/// </summary>
[Route("/ECM/ENETs/Overview")]
[Route("/ECM/ENETs")]
[Authorize("Read access for ENET screens")]

public class ENETDevicesOverview : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, UIApp.PageTitle("ENET Devices Overview"))));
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

        // The spacing and heading are raw markup frames, so they are emitted as written,
        // unescaped, and never change between renders.
        builder.AddMarkupContent(7, "<br>");
        builder.AddMarkupContent(8, "<h1>ENET Devices Overview</h1>\r\n<br>\r\n");

        builder.OpenComponent<ENETOverviewComponent>(9);
        builder.CloseComponent();
    }
}
