/*
 * Renders the detail page for one ECM log entry. It sets the browser title and draws a breadcrumb
 * of home, logs and a plain "Log Detail" crumb. It then passes the route's log identifier to
 * ECMLogDetailView inside an ECMErrorBoundary. The identifier goes from the URL segment into
 * LogEntryUUID and on, unchanged, into the view's LogUUID parameter.
 */
using ZALNOTOR.UI.Components.Components;
using ZALNOTOR.UI.Components.Components.ECMLogs;
using ZALNOTOR.UI.Pages.Components;
using ZALNOTOR.UI.Pages.Components.Breadcrumbs;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;

namespace ZALNOTOR.UI.Pages.Pages.Application.Pages.ECMLogs;

/// <summary>
/// The segment binds by name to LogEntryUUID and has no constraint, so any segment text is accepted
/// as it stands.
/// </summary>
[Route("/ECM/Logs/Details/{LogEntryUUID}")]
[Authorize("Read")]

public class LogDetails : ComponentBase
{
    #region Properties

    [Parameter]
    public required string LogEntryUUID { get; set; }

    #endregion

    /// <summary>
    /// Sequence numbers are fixed literals so the renderer can match the same frames from one
    /// render to the next.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, UIApp.PageTitle("Log Detail"))));
        builder.CloseComponent();

        builder.OpenElement(3, "div");
        builder.OpenComponent<FluentBreadcrumb>(4);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(crumbs =>
        {
            crumbs.OpenComponent<HomeBreadcrumbItem>(6);
            crumbs.CloseComponent();

            crumbs.OpenComponent<LogsBreadcrumbItem>(7);
            crumbs.CloseComponent();

            crumbs.OpenComponent<FluentBreadcrumbItem>(8);
            crumbs.AddAttribute(9, "ChildContent", (RenderFragment)(item => item.AddContent(10, "Log Detail")));
            crumbs.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenComponent<ECMErrorBoundary>(11);
        builder.AddAttribute(12, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<ECMLogDetailView>(13);
            content.AddComponentParameter(14, "LogUUID", LogEntryUUID);
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
