/*
 * Renders the jobs landing page under two paths. It shows a title, a breadcrumb of home and a
 * plain "Job Overview" crumb, a static heading and the BackgroundJobsOverview component.
 */
using ZALNOTOR.UI.Components.Components.Jobs;
using ZALNOTOR.UI.Pages.Components;
using ZALNOTOR.UI.Pages.Components.Breadcrumbs;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;

namespace ZALNOTOR.UI.Pages.Pages.Application.Pages.Jobs;

/// <summary>
/// Both /ECM/Jobs and /ECM/Jobs/Overview render this same page.
/// </summary>
[Route("/ECM/Jobs/Overview")]
[Route("/ECM/Jobs")]
[Authorize("Read Background Jobs")]

public class JobsOverview : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, UIApp.PageTitle("Jobs Overview"))));
        builder.CloseComponent();

        builder.OpenElement(3, "div");
        builder.OpenComponent<FluentBreadcrumb>(4);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(crumbs =>
        {
            crumbs.OpenComponent<HomeBreadcrumbItem>(6);
            crumbs.CloseComponent();

            // The current crumb is a bare FluentBreadcrumbItem carrying only text and no Href, so
            // it has no link.
            crumbs.OpenComponent<FluentBreadcrumbItem>(7);
            crumbs.AddAttribute(8, "ChildContent", (RenderFragment)(item => item.AddContent(9, "Job Overview")));
            crumbs.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();

        builder.AddMarkupContent(10, "<br>");
        builder.AddMarkupContent(11, "<h1>Jobs Overview</h1>\r\n<br>\r\n");

        builder.OpenComponent<BackgroundJobsOverview>(12);
        builder.CloseComponent();
    }
}
