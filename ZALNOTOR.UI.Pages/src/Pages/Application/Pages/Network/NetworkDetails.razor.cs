/*
 * Renders the details page for one network range: a page title, a heading, a breadcrumb trail
 * ending at the details crumb, then a NetworkDetailView that receives the range identifier taken
 * from the URL. Access requires the named authorization policy, and the page declares no render
 * mode of its own.
 */
using ZALNOTOR.UI.Components.Components.Networks;
using ZALNOTOR.UI.Pages.Components;
using ZALNOTOR.UI.Pages.Components.Breadcrumbs;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;

namespace ZALNOTOR.UI.Pages.Pages.Application.Pages.Network;

[Route("/ECM/Networks/Details/{NetworkRangeUUID}")]
[Authorize("Maintenance and Troubleshooting")]
public class NetworkDetails : ComponentBase
{
    /// <summary>
    /// The router binds this from the {NetworkRangeUUID} route segment by name. It is passed on as
    /// a plain string, with no parsing or checking here.
    /// </summary>
    [Parameter]
    public string NetworkRangeUUID { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Blazor's diffing uses these sequence numbers to match frames, so each source position
        // must keep the same constant number.
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
        {
            title.AddContent(2, UIApp.PageTitle("Network Range Details"));
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\r\n");
        builder.AddMarkupContent(4, "<h3>Network Ranges Details</h3>\r\n");

        builder.OpenElement(5, "div");
        builder.OpenComponent<FluentBreadcrumb>(6);
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(crumbs =>
        {
            crumbs.OpenComponent<HomeBreadcrumbItem>(8);
            crumbs.CloseComponent();
            crumbs.AddMarkupContent(9, "\r\n        ");
            crumbs.OpenComponent<NetworkRangeBreadcrumbItem>(10);
            crumbs.CloseComponent();
            crumbs.AddMarkupContent(11, "\r\n        ");
            crumbs.OpenComponent<NetworkRangeListBreadcrumbItem>(12);
            crumbs.CloseComponent();
            crumbs.AddMarkupContent(13, "\r\n        ");
            // Only the final crumb gets DisableNavigation set to true. The earlier crumbs are
            // given no parameters.
            crumbs.OpenComponent<NetworkRangeDetailsBreadcrumbItem>(14);
            crumbs.AddComponentParameter(15, "DisableNavigation", true);
            crumbs.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(16, "\r\n\r\n");

        builder.OpenComponent<NetworkDetailView>(17);
        builder.AddComponentParameter(18, "NetworkRangeUUID", NetworkRangeUUID);
        builder.CloseComponent();
    }
}
