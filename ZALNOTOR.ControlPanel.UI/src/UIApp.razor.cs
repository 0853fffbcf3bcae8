/*
 * Sets up routing. The Router scans the assembly containing UIApp for routable components and
 * renders a match through RouteView, with MainLayout as the default layout. When no route matches,
 * it sets the page title to "Not found" and shows an alert inside MainLayout through LayoutView.
 * Unknown addresses therefore keep the same header, menu and footer.
 */
#pragma warning disable 1591

using ZALNOTOR.ControlPanel.UI.Components.Layout;

namespace ZALNOTOR.ControlPanel.UI
{
    public class UIApp : Microsoft.AspNetCore.Components.ComponentBase
    {
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<Microsoft.AspNetCore.Components.Routing.Router>(0);
            // Only routes in this assembly are matched; pages in other assemblies are not found by
            // this Router.
            __builder.AddComponentParameter(1, nameof(Microsoft.AspNetCore.Components.Routing.Router.AppAssembly), typeof(UIApp).Assembly);
            __builder.AddAttribute(2, nameof(Microsoft.AspNetCore.Components.Routing.Router.Found), (Microsoft.AspNetCore.Components.RenderFragment<Microsoft.AspNetCore.Components.RouteData>)((routeData) => (__builder2) => {
                    __builder2.OpenComponent<Microsoft.AspNetCore.Components.RouteView>(3);
                    __builder2.AddComponentParameter(4, nameof(Microsoft.AspNetCore.Components.RouteView.RouteData), routeData);
                    // The default layout applies only to pages that do not declare a layout of
                    // their own.
                    __builder2.AddComponentParameter(5, nameof(Microsoft.AspNetCore.Components.RouteView.DefaultLayout), typeof(MainLayout));
                    __builder2.CloseComponent();
                }
                ));
            __builder.AddAttribute(6, nameof(Microsoft.AspNetCore.Components.Routing.Router.NotFound), (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                // PageTitle changes the browser tab title for the not-found case only.
                __builder2.OpenComponent<Microsoft.AspNetCore.Components.Web.PageTitle>(7);
                __builder2.AddAttribute(8, nameof(Microsoft.AspNetCore.Components.Web.PageTitle.ChildContent), (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    __builder3.AddContent(9, "Not found");
                }
                ));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(10, "\r\n        ");
                __builder2.OpenComponent<Microsoft.AspNetCore.Components.LayoutView>(11);
                // LayoutView wraps the message in MainLayout explicitly, because no RouteView is
                // involved when nothing matches.
                __builder2.AddComponentParameter(12, nameof(Microsoft.AspNetCore.Components.LayoutView.Layout), typeof(MainLayout));
                __builder2.AddAttribute(13, nameof(Microsoft.AspNetCore.Components.LayoutView.ChildContent), (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    __builder3.AddMarkupContent(14, "<p role=\"alert\">Sorry, there\'s nothing at this address.</p>");
                }
                ));
                __builder2.CloseComponent();
            }
            ));
            __builder.CloseComponent();
        }
    }
}
#pragma warning restore 1591
