/*
 * Renders the job-list view that follows publishing a design collection: a page title, a heading,
 * a breadcrumb trail, and CollectionPublishResults inside an ECMErrorBoundary. The breadcrumb adds
 * a plain Job List crumb after the publish step. The route and query binding match the publish
 * page, so the same collection UUID and device list reach the results component. Unlike the
 * publish page, DeviceUUIDs has no initializer. It is handed on as a plain string array, both to
 * the results component and to the publish crumb.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Authorization;
using Microsoft.FluentUI.AspNetCore.Components;
using ZALNOTOR.UI.Components.Components.Collections;
using ZALNOTOR.UI.Pages.Components;
using ZALNOTOR.UI.Components.Components;
using ZALNOTOR.UI.Pages.Components.Breadcrumbs;

namespace ZALNOTOR.UI.Pages.Pages.Application.Pages.Collections;

[Route("/ECM/DesignLibraries/Details/Publish/JobList/{DesignCollectionUUID}")]
[Authorize("Publish designs to devices")]
public class CollectionPublishPageResults : ComponentBase
{
    [Parameter]
    public required string DesignCollectionUUID { get; set; }

    /// <summary>
    /// This property is declared required and has no default value. The array seen at render time
    /// comes from the repeated device query values.
    /// </summary>
    [SupplyParameterFromQuery(Name = "device")]
    public required string[] DeviceUUIDs { get; set; }

    [Inject]
    private NavigationManager NavigationManager { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, UIApp.PageTitle("Design Publishing"))));
        builder.CloseComponent();

        builder.AddMarkupContent(3, "<h3>Design Publishing</h3>");

        builder.OpenElement(4, "div");
        builder.OpenComponent<FluentBreadcrumb>(5);
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(crumbs =>
        {
            crumbs.OpenComponent<HomeBreadcrumbItem>(7);
            crumbs.CloseComponent();
            crumbs.OpenComponent<DesignCollectionBreadcrumbItem>(8);
            crumbs.CloseComponent();
            crumbs.OpenComponent<DesignCollectionListBreadcrumbItem>(9);
            crumbs.CloseComponent();
            crumbs.OpenComponent<DesignCollectionDetailsBreadcrumbItem>(10);
            crumbs.AddComponentParameter(11, "DesignCollectionUUID", DesignCollectionUUID);
            crumbs.CloseComponent();
            // On this page the publish crumb gets the device list and collection UUID instead of
            // DisableNavigation. The plain Job List item after it is the last crumb.
            crumbs.OpenComponent<DesignPublishBreadcrumbItem>(12);
            crumbs.AddComponentParameter(13, "DeviceUUIDs", DeviceUUIDs);
            crumbs.AddComponentParameter(14, "DesignCollectionUUID", DesignCollectionUUID);
            crumbs.CloseComponent();
            crumbs.OpenComponent<FluentBreadcrumbItem>(15);
            crumbs.AddAttribute(16, "ChildContent", (RenderFragment)(item => item.AddContent(17, "Job List")));
            crumbs.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenComponent<ECMErrorBoundary>(18);
        builder.AddAttribute(19, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<CollectionPublishResults>(20);
            // The array is passed as string[] directly, while the publish page casts it to
            // ValueList<string>. The parameter is assigned by name at render time, so the
            // receiving property's type must accept an array.
            content.AddComponentParameter(21, "DeviceUUIDs", DeviceUUIDs);
            content.AddComponentParameter(22, "DesignCollectionUUID", DesignCollectionUUID);
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
