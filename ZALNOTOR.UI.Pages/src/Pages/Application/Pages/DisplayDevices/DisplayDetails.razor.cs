/*
 * Renders the detail page for one display device: a title that includes the device UUID, a
 * breadcrumb trail, and DisplayDeviceDetail for that UUID. The UUID comes from the route segment
 * and is passed on unchanged. Unlike on the log page, the device crumb here is added without
 * parameters.
 */
using ZALNOTOR.UI.Components.Components.Devices;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Authorization;
using Microsoft.FluentUI.AspNetCore.Components;
using ZALNOTOR.UI.Pages.Components;
using ZALNOTOR.UI.Pages.Components.Breadcrumbs;

namespace ZALNOTOR.UI.Pages.Pages.Application.Pages.DisplayDevices;
/// <summary>
/// Displays the detail view of a display device.
/// </summary>
[Route("/ECM/Displays/Details/{DeviceUUID}")]
[Authorize("Read access for device screens")]
public class DisplayDetails : ComponentBase
{
    /// <summary>
    /// The UUID of the display device whose details are to be viewed.
    /// </summary>
    [Parameter]
    public string? DeviceUUID { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        // The title is built when the fragment runs, so it reflects the current DeviceUUID. A null
        // UUID concatenates as an empty string, which gives "Display Device " with a trailing
        // space.
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, UIApp.PageTitle("Display Device " + DeviceUUID))));
        builder.CloseComponent();

        builder.OpenElement(3, "div");
        builder.OpenComponent<FluentBreadcrumb>(4);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(crumbs =>
        {
            crumbs.OpenComponent<HomeBreadcrumbItem>(6);
            crumbs.CloseComponent();
            crumbs.OpenComponent<DisplayDeviceOverviewBreadcrumbItem>(7);
            crumbs.CloseComponent();
            crumbs.OpenComponent<DisplayDeviceListBreadcrumbItem>(8);
            crumbs.CloseComponent();
            crumbs.OpenComponent<DisplayDeviceDetailBreadcrumbItem>(9);
            crumbs.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenComponent<DisplayDeviceDetail>(10);
        // DeviceUUID is declared nullable and is forwarded as it is, without any check.
        builder.AddComponentParameter(11, "DeviceUUID", DeviceUUID);
        builder.CloseComponent();
    }
}
