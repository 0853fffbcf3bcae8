/*
 * An admin-only routed page that shows the details of one user. It renders a page title, then a
 * breadcrumb trail that goes from home through the user overview and user list to the detail item.
 * The UserDetailComponent comes last, wrapped in ECMErrorBoundary. The page itself holds no state
 * apart from the user UUID from the route, which it passes straight to the detail component.
 */
using ZALNOTOR.UI.Components.Components.Users;
using ZALNOTOR.UI.Components.Components;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;
using ZALNOTOR.UI.Pages.Components.Breadcrumbs;
using ZALNOTOR.UI.Pages.Components;

#pragma warning disable 1591

namespace ZALNOTOR.UI.Pages.Pages.Application.Pages.Users
{
    /// <summary>
    /// The string names an authorization policy, which must be registered by the app.
    /// </summary>
    [Authorize("Admin")]
    [Route("/ECM/Users/Details/{UserUUID}")]
    public class UserDetails : ComponentBase
    {
        /// <summary>
        /// Filled from the {UserUUID} segment of the route template.
        /// </summary>
        [Parameter]
        public string? UserUUID { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            // The title text comes from UIApp.PageTitle, which is given the fixed label.
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder => titleBuilder.AddContent(2, UIApp.PageTitle("User Details"))));
            builder.CloseComponent();
            builder.AddMarkupContent(3, "\r\n\r\n");
            builder.OpenElement(4, "div");
            builder.OpenComponent<FluentBreadcrumb>(5);
            // The breadcrumb items appear in the order shown, from home to the current detail
            // page. None of them receives parameters here.
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(crumbBuilder =>
            {
                crumbBuilder.OpenComponent<HomeBreadcrumbItem>(7);
                crumbBuilder.CloseComponent();
                crumbBuilder.AddMarkupContent(8, "\r\n        ");
                crumbBuilder.OpenComponent<UserOverviewBreadcrumbItem>(9);
                crumbBuilder.CloseComponent();
                crumbBuilder.AddMarkupContent(10, "\r\n        ");
                crumbBuilder.OpenComponent<UserListBreadcrumbItem>(11);
                crumbBuilder.CloseComponent();
                crumbBuilder.AddMarkupContent(12, "\r\n        ");
                crumbBuilder.OpenComponent<UserDetailBreadcrumbItem>(13);
                crumbBuilder.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(14, "\r\n\r\n");
            // Only the detail component sits inside the error boundary; the title and breadcrumbs
            // are outside it.
            builder.OpenComponent<ECMErrorBoundary>(15);
            builder.AddAttribute(16, "ChildContent", (RenderFragment)(contentBuilder =>
            {
                contentBuilder.OpenComponent<UserDetailComponent>(17);
                // The parameter name "UserID" is a string, so it must match a parameter on
                // UserDetailComponent. Renaming either side without the other breaks the binding
                // at runtime.
                contentBuilder.AddComponentParameter(18, "UserID", UserUUID);
                contentBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
