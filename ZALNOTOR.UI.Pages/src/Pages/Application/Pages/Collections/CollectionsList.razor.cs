/*
 * Renders the routed list of design libraries, optionally filtered by a status taken from the
 * publishedDesignsFilter query string. On every render the query text is turned into a nullable
 * CollectionStatusV2 and passed as ListFilter to the shared CollectionsList component. That
 * component sits inside ECMErrorBoundary beneath a title, a heading and a breadcrumb trail. A
 * nested attribute makes the page run in interactive server mode with prerendering turned off.
 */
using ZALNOTOR.UI.Components.Components;
using ZALNOTOR.UI.Pages.Components;
using ZALNOTOR.UI.Pages.Components.Breadcrumbs;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;
using CollectionComponents = ZALNOTOR.UI.Components.Components.Collections;

namespace ZALNOTOR.UI.Pages.Pages.Application.Pages.Collections;

[Route("/ECM/DesignLibraries/List")]
[Authorize("Read")]
[CollectionsList.InteractiveServerWithoutPrerender]
public class CollectionsList : ComponentBase
{
	/// <summary>
	/// Raw query value, as in ?publishedDesignsFilter=X; it stays null when the key is absent.
	/// </summary>
	[SupplyParameterFromQuery(Name = "publishedDesignsFilter")]
	public string? CollectionFilter
	{
		get; set;
	}

	/// <summary>
	/// Null maps to null, meaning no filter. Otherwise Enum.Parse is case-sensitive and accepts a
	/// member name or a numeric string. Text matching neither throws ArgumentException, and that
	/// happens during rendering.
	/// </summary>
	private CollectionStatusV2? ParseEnum(string? parameter)
	{
		if (parameter is null)
		{
			return null;
		}

		return Enum.Parse<CollectionStatusV2>(parameter);
	}

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		RenderFragment title = content => content.AddContent(2, UIApp.PageTitle("Design Libraries"));

		RenderFragment crumbs = content =>
		{
			content.OpenComponent<HomeBreadcrumbItem>(8);
			content.CloseComponent();
			content.AddMarkupContent(9, "\r\n        ");
			content.OpenComponent<DesignCollectionBreadcrumbItem>(10);
			content.CloseComponent();
			content.AddMarkupContent(11, "\r\n        ");
			content.OpenComponent<DesignCollectionListBreadcrumbItem>(12);
			content.AddComponentParameter(13, "DisableNavigation", true);
			content.CloseComponent();
		};

		RenderFragment body = content =>
		{
			// The alias selects the shared component, because this page class has the same name.
			content.OpenComponent<CollectionComponents.CollectionsList>(17);
			content.AddComponentParameter(18, "ListFilter", ParseEnum(CollectionFilter));
			content.CloseComponent();
		};

		builder.OpenComponent<PageTitle>(0);
		builder.AddAttribute(1, "ChildContent", title);
		builder.CloseComponent();
		builder.AddMarkupContent(3, "\r\n\r\n");
		builder.AddMarkupContent(4, "<h3>Design Libraries</h3>\r\n\r\n");

		builder.OpenElement(5, "div");
		builder.OpenComponent<FluentBreadcrumb>(6);
		builder.AddAttribute(7, "ChildContent", crumbs);
		builder.CloseComponent();
		builder.CloseElement();
		builder.AddMarkupContent(14, "\r\n");

		builder.OpenComponent<ECMErrorBoundary>(15);
		builder.AddAttribute(16, "ChildContent", body);
		builder.CloseComponent();
	}

	/// <summary>
	/// Supplies InteractiveServerRenderMode with prerender set to false, so the page is rendered
	/// only once the interactive circuit exists. It takes effect through the attribute placed on
	/// the class.
	/// </summary>
	private sealed class InteractiveServerWithoutPrerenderAttribute : RenderModeAttribute
	{
		public override IComponentRenderMode Mode => new InteractiveServerRenderMode(false);
	}
}
