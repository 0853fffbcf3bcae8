/*
 * Renders the display device list, optionally filtered by device status from the query string.
 * ParseEnum turns each devicestatus query value into a DeviceStatusV2. The resulting array, or
 * null, goes to DisplayDeviceList along with ShowAllVisible set to false. The breadcrumb trail
 * ends in a plain Display List item.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.FluentUI.AspNetCore.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using ZALNOTOR.UI.Components.Components.Devices;
using ZALNOTOR.UI.Pages.Components;
using ZALNOTOR.UI.Pages.Components.Breadcrumbs;
using ZenroRo.Elite.TotalClient.Abstractions.DeviceV2;

namespace ZALNOTOR.UI.Pages.Pages.Application.Pages.DisplayDevices;

[Route("/ECM/Displays/List")]
[Authorize("Read access for device screens")]
public class DisplaysList : ComponentBase
{
    [SupplyParameterFromQuery(Name = "devicestatus")]
    public string[]? DeviceStatusFilter { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, UIApp.PageTitle("Display Device List"))));
        builder.CloseComponent();

        builder.OpenElement(3, "div");
        builder.OpenComponent<FluentBreadcrumb>(4);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(crumbs =>
        {
            crumbs.OpenComponent<HomeBreadcrumbItem>(6);
            crumbs.CloseComponent();
            crumbs.OpenComponent<DisplayDeviceOverviewBreadcrumbItem>(7);
            crumbs.CloseComponent();
            crumbs.OpenComponent<FluentBreadcrumbItem>(8);
            crumbs.AddAttribute(9, "ChildContent", (RenderFragment)(item => item.AddMarkupContent(10, "Display List")));
            crumbs.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenComponent<DisplayDeviceList>(11);
        builder.AddComponentParameter(12, "ShowAllVisible", false);
        builder.AddComponentParameter(13, "DeviceStatusFilter", ParseEnum(DeviceStatusFilter));
        builder.CloseComponent();
    }

    /// <summary>
    /// Both a missing query list and an empty one map to null rather than an empty array. The list
    /// component therefore sees a single form for "no filter".
    /// </summary>
    private DeviceStatusV2[]? ParseEnum(string[]? parameters)
    {
        if (parameters == null)
        {
            return null;
        }
        if (!parameters.Any())
        {
            return null;
        }

        // This Enum.Parse overload is case-sensitive and throws ArgumentException for a name that
        // matches no member, so one bad devicestatus value makes the whole render fail. A numeric
        // string parses to that underlying value even if no member defines it.
        return parameters.Select(x => (DeviceStatusV2)Enum.Parse(typeof(DeviceStatusV2), x)).ToArray();
    }
}
