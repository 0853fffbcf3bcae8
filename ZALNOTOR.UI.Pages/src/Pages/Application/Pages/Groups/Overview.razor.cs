/*
 * Renders the device groups landing page under two paths: a title, a home-only breadcrumb, a
 * static heading and the GroupOverviewView component.
 */
using ZALNOTOR.UI.Components.Components.Devices;
using ZALNOTOR.UI.Pages.Components.Breadcrumbs;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;

namespace ZALNOTOR.UI.Pages.Pages.Application.Pages.Groups;

/// <summary>
/// /ECM/Groups and /ECM/Groups/Overview both resolve to this same page.
/// </summary>
[Route("/ECM/Groups/Overview")]
[Route("/ECM/Groups")]
[Authorize("Read access for device groups screens")]

public class GroupsOverview : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        // The title text is added directly rather than through UIApp.PageTitle, so the title shows
        // exactly "Device Groups Overview".
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Device Groups Overview")));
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

        // The br frame and the heading are separate markup frames, each with its own fixed
        // sequence number.
        builder.AddMarkupContent(7, "<br>");
        builder.AddMarkupContent(8, "<h1>Device Groups Overview</h1>\r\n<br>\r\n");

        builder.OpenComponent<GroupOverviewView>(9);
        builder.CloseComponent();
    }
}
