/*
 * Details page for a single notification. It sets the browser title, draws a breadcrumb trail from
 * Home down to the details item, and then hands the route's uuid to NotificationDetailView, which
 * does the actual display. The render tree is built by hand against RenderTreeBuilder, so every
 * Open call must be matched by its Close call in the same nesting order.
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
    [Route("/ECM/Notifications/Details/{uuid}")]
    [Authorize("Read")]
    public class NotificationDetails : ComponentBase
    {
        /// <summary>
        /// Filled from the {uuid} route segment and passed unchanged to NotificationDetailView.
        /// </summary>
        [Parameter]
        required public string uuid { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, UIApp.PageTitle("Notification Details"))));
            builder.CloseComponent();

            builder.OpenElement(3, "div");
            builder.OpenComponent<FluentBreadcrumb>(4);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(crumbs =>
            {
                crumbs.OpenComponent<HomeBreadcrumbItem>(6);
                crumbs.CloseComponent();
                crumbs.OpenComponent<NotificationOverviewBreadcrumbItem>(7);
                crumbs.CloseComponent();
                crumbs.OpenComponent<NotificationListBreadcrumbItem>(8);
                crumbs.CloseComponent();
                // The last crumb stands for the current page, so only it gets DisableNavigation
                // set to true; the three crumbs before it keep their defaults.
                crumbs.OpenComponent<NotificationDetailsBreadcrumbItem>(9);
                crumbs.AddComponentParameter(10, "DisableNavigation", true);
                crumbs.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenComponent<NotificationDetailView>(11);
            builder.AddComponentParameter(12, "NotificationUUID", uuid);
            builder.CloseComponent();
        }
    }
}
