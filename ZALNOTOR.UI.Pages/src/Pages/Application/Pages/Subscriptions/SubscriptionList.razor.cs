/*
 * Subscription list page filtered by an optional filteractive query value. It sets the title and
 * heading, shows a breadcrumb from Home to the list, and renders the list component inside
 * ECMErrorBoundary, passing that value as FilterActive. The alias SubscriptionListComponent is
 * needed because this page class has the same simple name as the component it hosts.
 */
using ZALNOTOR.UI.Components.Components;
using ZALNOTOR.UI.Components.Components.ElitePlus;
using ZALNOTOR.UI.Pages.Components;
using ZALNOTOR.UI.Pages.Components.Breadcrumbs;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;
using SubscriptionListComponent = ZALNOTOR.UI.Components.Components.ElitePlus.SubscriptionList;

namespace ZALNOTOR.UI.Pages.Pages.Application.Pages.Subscriptions
{
    [Route("/ECM/EPlusSubs/List")]
    [Authorize("Read access for subscription screens")]
    public class SubscriptionList : ComponentBase
    {
        /// <summary>
        /// Nullable, so a missing filteractive key leaves null instead of false; ?filteractive=true
        /// yields true, ?filteractive=false yields false, and the value is passed on as is.
        /// </summary>
        [SupplyParameterFromQuery(Name = "filteractive")]
        public bool? FilterActiveFilter { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, UIApp.PageTitle("Elite Plus Subscriptions"))));
            builder.CloseComponent();

            builder.AddMarkupContent(3, "<h3>Elite Plus Subscriptions</h3>");

            builder.OpenElement(4, "div");
            builder.OpenComponent<FluentBreadcrumb>(5);
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(crumbs =>
            {
                crumbs.OpenComponent<HomeBreadcrumbItem>(7);
                crumbs.CloseComponent();
                crumbs.OpenComponent<SubscriptionOverviewBreadcrumbItem>(8);
                crumbs.CloseComponent();
                crumbs.OpenComponent<SubscriptionListBreadcrumbItem>(9);
                crumbs.AddComponentParameter(10, "DisableNavigation", true);
                crumbs.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();

            // Only the list component sits inside ECMErrorBoundary; the title, heading and
            // breadcrumb are rendered outside it.
            builder.OpenComponent<ECMErrorBoundary>(11);
            builder.AddAttribute(12, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<SubscriptionListComponent>(13);
                content.AddComponentParameter(14, "FilterActive", FilterActiveFilter);
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
