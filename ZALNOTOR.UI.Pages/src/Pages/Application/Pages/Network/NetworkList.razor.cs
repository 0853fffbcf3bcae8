/*
 * Renders the network range list page: a title, a heading, a breadcrumb trail whose last item is
 * the list crumb, then the NetworkList component with no parameters. The page needs the named
 * authorization policy and runs in interactive server mode through its nested attribute.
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

[Route("/ECM/Networks/List")]
[Authorize("Maintenance and Troubleshooting")]
[NetworksList.ServerRenderModeAttribute]
public class NetworksList : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
        {
            title.AddContent(2, UIApp.PageTitle("Network List"));
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\r\n");
        builder.AddMarkupContent(4, "<h3>Network Ranges List</h3>\r\n\r\n");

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
            // The list crumb is the current page here, so it gets DisableNavigation set to true.
            // The details page uses the same crumb without this parameter.
            crumbs.AddComponentParameter(13, "DisableNavigation", true);
            crumbs.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(14, "\r\n\r\n");

        builder.OpenComponent<NetworkList>(15);
        builder.CloseComponent();
    }

    /// <summary>
    /// This private nested attribute supplies the page's render mode. Passing false to
    /// InteractiveServerRenderMode turns off prerendering, so the component renders only once the
    /// interactive circuit is running.
    /// </summary>
    private sealed class ServerRenderModeAttribute : RenderModeAttribute
    {
        public override IComponentRenderMode Mode => new InteractiveServerRenderMode(false);
    }
}
