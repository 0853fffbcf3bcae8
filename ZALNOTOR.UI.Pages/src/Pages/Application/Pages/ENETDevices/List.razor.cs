/*
 * Builds the ENET device list page. It shows a title and a breadcrumb of home and ENET overview,
 * ending in the current list crumb with navigation turned off, and then the ENETList component.
 * The page has no parameters or state of its own and passes nothing to the list.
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
/// Unlike the overview page, only this single path reaches the list.
/// </summary>
[Route("/ECM/ENETs/List")]
[Authorize("Read access for ENET screens")]

public class ENETDevicesList : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, UIApp.PageTitle("ENET List"))));
        builder.CloseComponent();

        builder.OpenElement(3, "div");
        builder.OpenComponent<FluentBreadcrumb>(4);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(crumbs =>
        {
            crumbs.OpenComponent<HomeBreadcrumbItem>(6);
            crumbs.CloseComponent();

            crumbs.OpenComponent<ENETOverviewBreadcrumbItem>(7);
            crumbs.CloseComponent();

            crumbs.OpenComponent<ENETListBreadcrumbItem>(8);
            // Turning navigation off marks the list crumb as the current location; the two crumbs
            // before it get no such parameter.
            crumbs.AddComponentParameter(9, "DisableNavigation", true);
            crumbs.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenComponent<ENETList>(10);
        builder.CloseComponent();
    }
}
