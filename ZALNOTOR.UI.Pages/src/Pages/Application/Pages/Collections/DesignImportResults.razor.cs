/*
 * Renders the design import job page for users meeting the "Content Management Locally" policy.
 * Device UUIDs read from the query string are passed unchanged to the DesignImportResults
 * component. That component sits inside ECMErrorBoundary beneath a title, a heading, and a
 * breadcrumb trail whose last item is a plain "Job List" label.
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
[Route("/ECM/DesignLibraries/Import")]
[Authorize("Content Management Locally")]
public class DesignImportPageResults : ComponentBase
{
	/// <summary>
	/// Each device key in the query fills the array in order; for example, ?device=a&amp;device=b
	/// gives ["a", "b"].
	/// </summary>
	[SupplyParameterFromQuery(Name = "device")]
	public required string[] DeviceUUIDs
	{
		get; set;
	}

	[Inject]
	private NavigationManager NavigationManager { get; set; } = default!;

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		RenderFragment title = content => content.AddContent(2, UIApp.PageTitle("Design Importing"));

		// Sequence 14 falls inside the 8–15 range that the crumbs fragment uses, which keeps every
		// number in this method distinct.
		RenderFragment jobListLabel = content => content.AddContent(14, "Job List");

		RenderFragment crumbs = content =>
		{
			content.OpenComponent<HomeBreadcrumbItem>(8);
			content.CloseComponent();
			content.AddMarkupContent(9, "\r\n        ");
			content.OpenComponent<DesignCollectionBreadcrumbItem>(10);
			content.CloseComponent();
			content.AddMarkupContent(11, "\r\n        ");
			// A generic FluentBreadcrumbItem with only ChildContent stands in for a dedicated
			// breadcrumb component here.
			content.OpenComponent<FluentBreadcrumbItem>(12);
			content.AddAttribute(13, "ChildContent", jobListLabel);
			content.CloseComponent();
		};

		RenderFragment body = content =>
		{
			content.OpenComponent<DesignImportResults>(18);
			content.AddComponentParameter(19, "DeviceUUIDs", DeviceUUIDs);
			content.CloseComponent();
		};

		builder.OpenComponent<PageTitle>(0);
		builder.AddAttribute(1, "ChildContent", title);
		builder.CloseComponent();
		builder.AddMarkupContent(3, "\r\n\r\n");
		builder.AddMarkupContent(4, "<h3>Design Importing</h3>\r\n\r\n");

		builder.OpenElement(5, "div");
		builder.OpenComponent<FluentBreadcrumb>(6);
		builder.AddAttribute(7, "ChildContent", crumbs);
		builder.CloseComponent();
		builder.CloseElement();
		builder.AddMarkupContent(15, "\r\n");

		builder.OpenComponent<ECMErrorBoundary>(16);
		builder.AddAttribute(17, "ChildContent", body);
		builder.CloseComponent();
	}
}
