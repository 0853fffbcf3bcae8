/*
 * Landing page for notifications, reachable at both /ECM/Notifications and
 * /ECM/Notifications/Overview; it sets the title, shows a two-item breadcrumb and then renders
 * NotificationOverviewView with no parameters.
 */
using ZALNOTOR.UI.Components.Components.Notifications;
using ZALNOTOR.UI.Pages.Components;
using ZALNOTOR.UI.Pages.Components.Breadcrumbs;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;

namespace ZALNOTOR.UI.Pages.Pages.Application.Pages.Notifications
{
    [Route("/ECM/Notifications/Overview")]
    [Route("/ECM/Notifications")]
    [Authorize("Read")]
    public class NotificationsOverview : ComponentBase
    {
        /// <summary>
        /// Sequence numbers are fixed literals that rise in source order, including those inside
        /// the lambdas, so Blazor's diff can pair frames from one render with the next. Inserting a
        /// frame means giving it a new, unused number, not renumbering everything by position.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, UIApp.PageTitle("Notifications Overview"))));
            builder.CloseComponent();

            builder.OpenElement(3, "div");
            builder.OpenComponent<FluentBreadcrumb>(4);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(crumbs =>
            {
                crumbs.OpenComponent<HomeBreadcrumbItem>(6);
                crumbs.CloseComponent();
                crumbs.OpenComponent<NotificationOverviewBreadcrumbItem>(7);
                // The overview crumb names this page, so it is made non-navigating.
                crumbs.AddComponentParameter(8, "DisableNavigation", true);
                crumbs.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenComponent<NotificationOverviewView>(9);
            builder.CloseComponent();
        }
    }
}
