/*
 * Renders the detail page for one design collection: a page title, a heading, a breadcrumb trail
 * ending at the details step, and CollectionDetail inside an ECMErrorBoundary. The collection UUID
 * from the route is the page's only input and is passed straight through. Its crumb list is the
 * prefix shared with the publish pages, which add more crumbs after the details one.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;
using ZALNOTOR.UI.Components.Components.Collections;
using ZALNOTOR.UI.Pages.Components;
using ZALNOTOR.UI.Components.Components;
using ZALNOTOR.UI.Pages.Components.Breadcrumbs;

namespace ZALNOTOR.UI.Pages.Pages.Application.Pages.Collections;

/// <summary>
/// A page that displays the details of a design collection.
/// </summary>
[Route("/ECM/DesignLibraries/Details/{DesignCollectionUUID}")]
[Authorize("Read")]
public class CollectionsDetails : ComponentBase
{
    /// <summary>
    /// The UUID of the design library to be viewed.
    /// </summary>
    [Parameter]
    public required string DesignCollectionUUID { get; set; }

    /// <summary>
    /// Output appears in the order it is added: title, heading, breadcrumb div, then the
    /// error-boundary content. The sequence numbers must stay increasing literals so diffing stays
    /// stable.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, UIApp.PageTitle("Design Library Details"))));
        builder.CloseComponent();

        builder.AddMarkupContent(3, "<h3>Design Library Details</h3>");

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
            // Here the details crumb is the current page. It gets DisableNavigation instead of the
            // DesignCollectionUUID that the publish pages pass to it.
            crumbs.AddComponentParameter(11, "DisableNavigation", true);
            crumbs.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenComponent<ECMErrorBoundary>(12);
        builder.AddAttribute(13, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<CollectionDetail>(14);
            content.AddComponentParameter(15, "DesignCollectionUUID", DesignCollectionUUID);
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
