/*
 * Renders a single device log entry: a page title, a breadcrumb trail down to the device and the
 * log entry, and the components library's DeviceLogDetails component. Two route segments identify
 * the device and the entry, and both are renamed on the way: DisplayDeviceUUID becomes DeviceUUID,
 * and DeviceLogUUID becomes LogEntryUUID. No heading or error boundary is rendered.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.FluentUI.AspNetCore.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using ZALNOTOR.UI.Pages.Components;
using ZALNOTOR.UI.Pages.Components.Breadcrumbs;

namespace ZALNOTOR.UI.Pages.Pages.Application.Pages.DisplayDevices;

[Route("/ECM/Displays/Details/{DisplayDeviceUUID}/Log/{DeviceLogUUID}")]
[Authorize("Read access for device screens")]
public class DeviceLogDetails : ComponentBase
{
    [Parameter]
    public required string DeviceLogUUID { get; set; }

    [Parameter]
    public required string DisplayDeviceUUID { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, UIApp.PageTitle("Device Log Detail"))));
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
            // The device crumb receives the route's device UUID under the name DeviceUUID. The log
            // crumb after it is the current page and gets DisableNavigation.
            crumbs.AddComponentParameter(10, "DeviceUUID", DisplayDeviceUUID);
            crumbs.CloseComponent();
            crumbs.OpenComponent<DeviceLogDetailBreadcrumbItem>(11);
            crumbs.AddComponentParameter(12, "DisableNavigation", true);
            crumbs.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();

        // The fully qualified name is required because, inside this class, the bare name
        // DeviceLogDetails resolves to the page itself.
        builder.OpenComponent<ZALNOTOR.UI.Components.Components.Devices.DeviceLogDetails>(13);
        builder.AddComponentParameter(14, "DeviceUUID", DisplayDeviceUUID);
        builder.AddComponentParameter(15, "LogEntryUUID", DeviceLogUUID);
        builder.CloseComponent();
    }
}
