/*
 * Overview page for subscriptions, served at /ECM/EPlusSubs and /ECM/EPlusSubs/Overview. It sets
 * the title, shows a breadcrumb holding only the Home item, writes a line break and a level-one
 * heading as raw markup, and then renders ElitePlusOverview.
 */
using ZALNOTOR.UI.Pages.Components;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;
using ZALNOTOR.UI.Pages.Components.Breadcrumbs;
using ZALNOTOR.UI.Components.Components.Users;
using ZALNOTOR.UI.Components.Components.ElitePlus;

namespace ZALNOTOR.UI.Pages.Pages.Application.Pages.Subscriptions
{
    /// <summary>
    /// This is the code behind class for the ElitePlus page
    /// </summary>
    [Route("/ECM/EPlusSubs/Overview")]
    [Route("/ECM/EPlusSubs")]
    [Authorize("Read access for subscription screens")]
    public class SubscriptionOverview : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, UIApp.PageTitle("ElitePlus Subscriptions Overview"))));
            builder.CloseComponent();

            builder.OpenElement(3, "div");
            builder.OpenComponent<FluentBreadcrumb>(4);
            // The trail stops at Home, so no crumb here carries DisableNavigation.
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(crumbs =>
            {
                crumbs.OpenComponent<HomeBreadcrumbItem>(6);
                crumbs.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();

            // Each AddMarkupContent string is inserted as HTML, not as encoded text, so its tags
            // render as elements.
            builder.AddMarkupContent(7, "<br>");
            builder.AddMarkupContent(8, "<h1>ElitePlus Subscriptions Overview</h1><br>");

            builder.OpenComponent<ElitePlusOverview>(9);
            builder.CloseComponent();
        }
    }
}
