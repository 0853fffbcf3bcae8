/*
 * Shows the detail page for one device group identified by the URL. It sets the title and shows a
 * static heading above a breadcrumb of home, device groups, the group list and a plain text crumb.
 * It then passes the route's group identifier unchanged to GroupDetailView.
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

[Route("/ECM/Groups/Details/{DeviceGroupUUID}")]
[Authorize("Read access for device groups screens")]

public class GroupDetails : ComponentBase
{
    #region Properties

    /// <summary>
    /// Initialised to null! because the router fills it from the route segment before the first
    /// render, so BuildRenderTree always sees the bound value.
    /// </summary>
    [Parameter]
    public String DeviceGroupUUID { get; set; } = null!;

    #endregion

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, UIApp.PageTitle("Device Group Details"))));
        builder.CloseComponent();

        // Here the heading markup comes before the breadcrumb element, so it renders above the
        // trail rather than below it.
        builder.AddMarkupContent(3, "<h3>Device Group Details</h3>\r\n");

        builder.OpenElement(4, "div");
        builder.OpenComponent<FluentBreadcrumb>(5);
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(crumbs =>
        {
            crumbs.OpenComponent<HomeBreadcrumbItem>(7);
            crumbs.CloseComponent();

            crumbs.OpenComponent<DeviceGroupBreadcrumbItem>(8);
            crumbs.CloseComponent();

            crumbs.OpenComponent<DeviceGroupListBreadcrumbItem>(9);
            crumbs.CloseComponent();

            // The last crumb is a bare FluentBreadcrumbItem with text and no Href, marking the
            // current page.
            crumbs.OpenComponent<FluentBreadcrumbItem>(10);
            crumbs.AddAttribute(11, "ChildContent", (RenderFragment)(item => item.AddContent(12, "Device Groups Detail")));
            crumbs.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenComponent<GroupDetailView>(13);
        builder.AddComponentParameter(14, "DeviceGroupUUID", DeviceGroupUUID);
        builder.CloseComponent();
    }
}
