/*
 * Defines the scan report history page and the two breadcrumb items it uses. The page renders a
 * title, a heading and a trail of home, overview and list crumbs, then the history view from the
 * components library inside ECMErrorBoundary. Both breadcrumb items build their link targets for
 * the "ScanReports" area by casting the injected navigation service to IAreaNavigationService. The
 * list item can drop its link.
 */
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using ZALNOTOR.UI.Components.Components;
using ZALNOTOR.UI.Pages.Components;
using ZALNOTOR.UI.Pages.Components.Breadcrumbs;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;
using ScanReportHistoryView = ZALNOTOR.UI.Components.Components.Scans.ScanReportHistoryList;

namespace ZALNOTOR.UI.Pages.Pages.Application.Pages.ScanReports;

[Route("/ECM/ScanReports/HistoryList")]
[Authorize("Maintenance and Troubleshooting")]
[ScanReportHistoryList.ServerRenderModeAttribute]
public class ScanReportHistoryList : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
        {
            title.AddContent(2, UIApp.PageTitle("Scan Report History"));
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\r\n\r\n");
        builder.AddMarkupContent(4, "<h3>Scan Report History</h3>\r\n\r\n");

        builder.OpenElement(5, "div");
        builder.OpenComponent<FluentBreadcrumb>(6);
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(crumbs =>
        {
            crumbs.OpenComponent<HomeBreadcrumbItem>(8);
            crumbs.CloseComponent();
            crumbs.AddMarkupContent(9, "\r\n        ");
            crumbs.OpenComponent<ScanReportOverviewBreadcrumbItem>(10);
            crumbs.CloseComponent();
            crumbs.AddMarkupContent(11, "\r\n        ");
            crumbs.OpenComponent<ScanReportListBreadcrumbItem>(12);
            // Using nameof ties the parameter name to the property, so renaming DisableNavigation
            // breaks the build instead of silently passing an unknown parameter.
            crumbs.AddComponentParameter(13, nameof(ScanReportListBreadcrumbItem.DisableNavigation), true);
            crumbs.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(14, "\r\n\r\n");

        // The view is handed to ECMErrorBoundary as its ChildContent rather than rendered directly
        // by the page.
        builder.OpenComponent<ECMErrorBoundary>(15);
        builder.AddAttribute(16, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<ScanReportHistoryView>(17);
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private sealed class ServerRenderModeAttribute : RenderModeAttribute
    {
        public override IComponentRenderMode Mode => new InteractiveServerRenderMode(false);
    }
}

/// <summary>
/// The list crumb implements IECMBreadcrumbItem. This page uses it as the current crumb with
/// navigation disabled.
/// </summary>
public class ScanReportListBreadcrumbItem : ComponentBase, IECMBreadcrumbItem
{
    [Inject]
    private IEliteNavigationService _eliteNavigationService { get; set; } = null!;
    [Parameter]
    public bool DisableNavigation { get; set; } = false;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FluentBreadcrumbItem>(0);
        // When DisableNavigation is true, Href is null and the service is never called. Otherwise
        // the explicit cast throws InvalidCastException if the injected service does not implement
        // IAreaNavigationService.
        builder.AddComponentParameter(1, "Href",
            DisableNavigation ? null : ((IAreaNavigationService)_eliteNavigationService).GetAreaHistoryList("ScanReports"));
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
        {
            content.AddMarkupContent(3, "\r\n    Scan Report List\r\n");
        }));
        builder.CloseComponent();
    }
}

public class ScanReportOverviewBreadcrumbItem : ComponentBase
{
    [Inject]
    private IEliteNavigationService _eliteNavigationService { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FluentBreadcrumbItem>(0);
        // This crumb has no switch to drop its Href, so it always links to the area overview.
        builder.AddComponentParameter(1, "Href",
            ((IAreaNavigationService)_eliteNavigationService).GetAreaOverview("ScanReports"));
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
        {
            content.AddMarkupContent(3, "\r\n    Scan Reports Overview\r\n");
        }));
        builder.CloseComponent();
    }
}
