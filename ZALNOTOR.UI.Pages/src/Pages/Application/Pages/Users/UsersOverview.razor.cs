/*
 * Landing page for users at /ECM/Users and /ECM/Users/Overview, limited to the "Admin" policy. It
 * sets the title, shows a breadcrumb of Home and the user overview item, writes a header label and
 * renders UserOverviewComponent.
 */
using ZALNOTOR.UI.Pages.Components;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;
using ZALNOTOR.UI.Pages.Components.Breadcrumbs;
using ZALNOTOR.UI.Components.Components.Users;

namespace ZALNOTOR.UI.Pages.Pages.Application.Pages.Users
{
    /// <summary>
    /// This is the code behind class for the Users page
    /// </summary>
    [Route("/ECM/Users/Overview")]
    [Route("/ECM/Users")]
    [Authorize("Admin")]
    public class UsersOverview : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, UIApp.PageTitle("Users Overview"))));
            builder.CloseComponent();

            builder.OpenElement(3, "div");
            builder.OpenComponent<FluentBreadcrumb>(4);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(crumbs =>
            {
                crumbs.OpenComponent<HomeBreadcrumbItem>(6);
                crumbs.CloseComponent();
                crumbs.OpenComponent<UserOverviewBreadcrumbItem>(7);
                crumbs.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();

            // The heading is a FluentLabel with Typography.Header rather than raw markup, so its
            // text goes through AddContent and is HTML-encoded, unlike the markup headings on the
            // subscription pages.
            builder.OpenComponent<FluentLabel>(8);
            builder.AddComponentParameter(9, "Typo", Typography.Header);
            builder.AddAttribute(10, "ChildContent", (RenderFragment)(label => label.AddContent(11, "Users Overview")));
            builder.CloseComponent();

            // Rendered without parameters and outside any ECMErrorBoundary, unlike the component
            // on the UsersList page.
            builder.OpenComponent<UserOverviewComponent>(12);
            builder.CloseComponent();
        }
    }
}
