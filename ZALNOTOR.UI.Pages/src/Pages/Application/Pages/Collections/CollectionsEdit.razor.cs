/*
 * Renders the routed page for editing one design library: a page title, a breadcrumb trail ending
 * in an edit item with DisableNavigation set, and a CollectionEdit component inside
 * ECMErrorBoundary. The DesignCollectionUUID route segment goes unchanged to both the details
 * breadcrumb and the editor. Access requires the "Content Management Locally" authorization
 * policy.
 */
using ZALNOTOR.UI.Components.Components;
using ZALNOTOR.UI.Components.Components.Collections;
using ZALNOTOR.UI.Pages.Components;
using ZALNOTOR.UI.Pages.Components.Breadcrumbs;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;

namespace ZALNOTOR.UI.Pages.Pages.Application.Pages.Collections;

[Route("/ECM/DesignLibraries/Edit/{DesignCollectionUUID}")]
[Authorize("Content Management Locally")]

public class CollectionsEdit : ComponentBase
{
	/// <summary>
	/// Bound from the {DesignCollectionUUID} route segment; this page neither parses nor checks it.
	/// </summary>
	[Parameter]
	public required string DesignCollectionUUID
	{
		get; set;
	}

	/// <summary>
	/// Sequence numbers are distinct across the whole method, including the ones inside the
	/// fragment lambdas, so Blazor's diff can match each frame between renders. A renumbered call
	/// must stay distinct from all the others.
	/// </summary>
	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		RenderFragment title = content => content.AddContent(2, UIApp.PageTitle("Design Library Edit"));

		RenderFragment crumbs = content =>
		{
			content.OpenComponent<HomeBreadcrumbItem>(7);
			content.CloseComponent();
			content.AddMarkupContent(8, "\r\n        ");
			content.OpenComponent<DesignCollectionBreadcrumbItem>(9);
			content.CloseComponent();
			content.AddMarkupContent(10, "\r\n        ");
			content.OpenComponent<DesignCollectionListBreadcrumbItem>(11);
			content.CloseComponent();
			content.AddMarkupContent(12, "\r\n        ");
			content.OpenComponent<DesignCollectionDetailsBreadcrumbItem>(13);
			content.AddComponentParameter(14, "DesignCollectionUUID", DesignCollectionUUID);
			content.CloseComponent();
			content.AddMarkupContent(15, "\r\n        ");
			content.OpenComponent<DesignCollectionEditBreadcrumbItem>(16);
			content.AddComponentParameter(17, "DisableNavigation", true);
			content.CloseComponent();
		};

		RenderFragment body = content =>
		{
			content.OpenComponent<CollectionEdit>(21);
			content.AddComponentParameter(22, "DesignCollectionUUID", DesignCollectionUUID);
			content.CloseComponent();
		};

		builder.OpenComponent<PageTitle>(0);
		builder.AddAttribute(1, "ChildContent", title);
		builder.CloseComponent();
		builder.AddMarkupContent(3, "\r\n");

		builder.OpenElement(4, "div");
		builder.OpenComponent<FluentBreadcrumb>(5);
		builder.AddAttribute(6, "ChildContent", crumbs);
		builder.CloseComponent();
		builder.CloseElement();
		builder.AddMarkupContent(18, "\r\n");

		// Only the editor is placed inside ECMErrorBoundary; the title and breadcrumbs sit outside
		// it.
		builder.OpenComponent<ECMErrorBoundary>(19);
		builder.AddAttribute(20, "ChildContent", body);
		builder.CloseComponent();
	}
}
