/*
 * Shows the device group list page. It renders a title and a static heading, then a breadcrumb
 * whose last crumb is the group list with navigation disabled. Below that comes the
 * DeviceGroupsList component, which receives nothing from this page.
 */
using ZALNOTOR.UI.Components.Components.Devices;
using ZALNOTOR.UI.Pages.Components;
using ZALNOTOR.UI.Pages.Components.Breadcrumbs;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;

namespace ZALNOTOR.UI.Pages.Pages.Application.Pages.Groups;

[Route("/ECM/Groups/List")]
[Authorize("Read access for device groups screens")]

public class GroupsList : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, UIApp.PageTitle("Device Groups"))));
        builder.CloseComponent();

        // The heading and its trailing line breaks go out as one unescaped markup frame.
        builder.AddMarkupContent(3, "<h3>Device Groups List</h3>\r\n\r\n");

        builder.OpenElement(4, "div");
        builder.OpenComponent<FluentBreadcrumb>(5);
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(crumbs =>
        {
            crumbs.OpenComponent<HomeBreadcrumbItem>(7);
            crumbs.CloseComponent();

            crumbs.OpenComponent<DeviceGroupBreadcrumbItem>(8);
            crumbs.CloseComponent();

            crumbs.OpenComponent<DeviceGroupListBreadcrumbItem>(9);
            // Only the current crumb gets DisableNavigation; the home and device group crumbs
            // before it are added without it.
            crumbs.AddComponentParameter(10, "DisableNavigation", true);
            crumbs.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenComponent<DeviceGroupsList>(11);
        builder.CloseComponent();
    }
}
