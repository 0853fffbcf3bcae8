/*
 * Details page for one subscription. It sets the title, writes a level-three heading, builds a
 * four-step breadcrumb ending at the details item, and passes the SubscriptionUUID route value to
 * SubscriptionDetailsComponent. Unlike the notification pages, a plain markup heading is placed
 * before the breadcrumb div.
 */
using ZALNOTOR.UI.Components.Components.ElitePlus;
using ZALNOTOR.UI.Pages.Components;
using ZALNOTOR.UI.Pages.Components.Breadcrumbs;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;

namespace ZALNOTOR.UI.Pages.Pages.Application.Pages.Subscriptions
{
    [Route("/ECM/EPlusSubs/Details/{SubscriptionUUID}")]
    [Authorize("Read access for subscription screens")]
    public class SubscriptionDetails : ComponentBase
    {
        /// <summary>
        /// Set from the {SubscriptionUUID} segment; the property name has to keep matching the
        /// route template for the router to fill it.
        /// </summary>
        [Parameter]
        public string SubscriptionUUID { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, UIApp.PageTitle("Elite Plus Subscriptions Details"))));
            builder.CloseComponent();

            // Because the heading takes sequence 3, the breadcrumb frames start at 4 instead of 3
            // as on the notification pages.
            builder.AddMarkupContent(3, "<h3>Elite Plus Subscription Details</h3>");

            builder.OpenElement(4, "div");
            builder.OpenComponent<FluentBreadcrumb>(5);
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(crumbs =>
            {
                crumbs.OpenComponent<HomeBreadcrumbItem>(7);
                crumbs.CloseComponent();
                crumbs.OpenComponent<SubscriptionOverviewBreadcrumbItem>(8);
                crumbs.CloseComponent();
                crumbs.OpenComponent<SubscriptionListBreadcrumbItem>(9);
                crumbs.CloseComponent();
                // Only the final crumb, which stands for this page, gets DisableNavigation; the
                // three crumbs before it keep their defaults.
                crumbs.OpenComponent<SubscriptionDetailsBreadcrumbItem>(10);
                crumbs.AddComponentParameter(11, "DisableNavigation", true);
                crumbs.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenComponent<SubscriptionDetailsComponent>(12);
            builder.AddComponentParameter(13, "SubscriptionUUID", SubscriptionUUID);
            builder.CloseComponent();
        }
    }
}
