/*
 * Renders the design libraries landing page, which is reachable at both
 * /ECM/DesignLibraries/Overview and /ECM/DesignLibraries for users meeting the "Read" policy. It
 * outputs a title, a breadcrumb trail holding only the home item, a heading, and the shared
 * CollectionsOverview component with no parameters.
 */
using ZALNOTOR.UI.Pages.Components;
using ZALNOTOR.UI.Pages.Components.Breadcrumbs;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;
using CollectionComponents = ZALNOTOR.UI.Components.Components.Collections;

namespace ZALNOTOR.UI.Pages.Pages.Application.Pages.Collections;
[Route("/ECM/DesignLibraries/Overview")]
[Route("/ECM/DesignLibraries")]
[Authorize("Read")]
public class CollectionsOverview : ComponentBase
{
	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		RenderFragment title = content => content.AddContent(2, UIApp.PageTitle("Design Libraries"));

		RenderFragment crumbs = content =>
		{
			content.OpenComponent<HomeBreadcrumbItem>(7);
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

		builder.AddMarkupContent(8, "\r\n<br>\r\n");
		builder.AddMarkupContent(9, "<h1>Design Libraries Overview</h1>\r\n<br>\r\n\r\n\r\n");

		// Unlike the list and edit pages, this component is not wrapped in ECMErrorBoundary.
		builder.OpenComponent<CollectionComponents.CollectionsOverview>(10);
		builder.CloseComponent();
	}
}
