/*
 * User list page limited to the "Admin" policy. It sets the title, draws a breadcrumb of Home,
 * user overview and user list, and then renders UserListComponent wrapped in ECMErrorBoundary. The
 * page passes no parameters and reads no query or route values.
 */
using ZALNOTOR.UI.Pages.Components;
using ZALNOTOR.UI.Components.Components;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;
using ZALNOTOR.UI.Components.Components.Users;
using ZALNOTOR.UI.Pages.Components.Breadcrumbs;


namespace ZALNOTOR.UI.Pages.Pages.Application.Pages.Users
{
    /// <summary>
    /// This is the code behind class for the Users page
    /// </summary>
    [Route("/ECM/Users/List")]
    [Authorize("Admin")]
    public class UsersList : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, UIApp.PageTitle("Users List"))));
            builder.CloseComponent();

            builder.OpenElement(3, "div");
            builder.OpenComponent<FluentBreadcrumb>(4);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(crumbs =>
            {
                crumbs.OpenComponent<HomeBreadcrumbItem>(6);
                crumbs.CloseComponent();
                crumbs.OpenComponent<UserOverviewBreadcrumbItem>(7);
                crumbs.CloseComponent();
                // Unlike the notification and subscription pages, no crumb here sets
                // DisableNavigation, so the list crumb for the current page keeps its default
                // behaviour.
                crumbs.OpenComponent<UserListBreadcrumbItem>(8);
                crumbs.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();

            // Only the list component sits inside ECMErrorBoundary; the breadcrumb above it is
            // rendered outside.
            builder.OpenComponent<ECMErrorBoundary>(9);
            builder.AddAttribute(10, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<UserListComponent>(11);
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
