/*
 * Renders the page for publishing a design collection to devices: a page title, a heading, a
 * breadcrumb trail that ends at the publish step, and the CollectionPublish component inside an
 * ECMErrorBoundary. The collection UUID comes from the route, and the device UUIDs come from
 * repeated device query values. Both values are read only inside BuildRenderTree and passed on as
 * component parameters.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Authorization;
using Microsoft.FluentUI.AspNetCore.Components;
using ZALNOTOR.UI.Components.Components.Collections;
using ZALNOTOR.UI.Pages.Components;
using ZALNOTOR.UI.Pages.Components.Breadcrumbs;
using ZALNOTOR.UI.Components.Components;
using ZenroRo.Core.Tools.Collections;

namespace ZALNOTOR.UI.Pages.Pages.Application.Pages.Collections;

/// <summary>
/// The {DesignCollectionUUID} segment binds to the parameter property of the same name, so renaming
/// one means renaming the other.
/// </summary>
[Route("/ECM/DesignLibraries/Details/Publish/{DesignCollectionUUID}")]
[Authorize("Publish designs to devices")]
public class CollectionPublishPage : ComponentBase
{
    [Parameter]
    public required string DesignCollectionUUID { get; set; }

    /// <summary>
    /// A query such as ?device=a&amp;device=b binds to a two-element array in query order. The
    /// initializer gives the property a non-null empty array as its starting value.
    /// </summary>
    [SupplyParameterFromQuery(Name = "device")]
    public string[] DeviceUUIDs { get; set; } = Array.Empty<string>();

    [Inject]
    private NavigationManager NavigationManager { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The integers passed to the builder are Blazor sequence numbers used for diffing. They
        // keep increasing through the nested fragments and must stay fixed literals when lines are
        // added or moved.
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
            crumbs.OpenComponent<DesignPublishBreadcrumbItem>(12);
            // Only the final crumb, the one for this page, gets DisableNavigation.
            crumbs.AddComponentParameter(13, "DisableNavigation", true);
            crumbs.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenComponent<ECMErrorBoundary>(14);
        builder.AddAttribute(15, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<CollectionPublish>(16);
            // Parameters are matched by name at render time, so the explicit cast decides the
            // runtime type CollectionPublish receives. A misspelt name or a mismatched type fails
            // when rendering, not when compiling.
            content.AddComponentParameter(17, "DeviceUUIDs", (ValueList<string>)DeviceUUIDs);
            content.AddComponentParameter(18, "DesignCollectionUUID", DesignCollectionUUID);
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
