/*
 * Renders the page for editing a design's background image, for users meeting the "Edit Background
 * Images" policy. When parameters arrive, it decodes the DesignUUID route value into a composite
 * key and lets the editor service fast-forward that key. It then builds a callback that loads the
 * design and returns its Background media. The key and the callback go to SlideEdit along with
 * ForceJPG set to true, beneath a breadcrumb trail and a page title.
 */
using ZALNOTOR.UI.Components.Components.Collections;
using ZALNOTOR.UI.Pages.Components;
using ZALNOTOR.UI.Pages.Components.Breadcrumbs;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;

namespace ZALNOTOR.UI.Pages.Pages.Application.Pages.Collections;

[Route("/ECM/DesignLibraries/Edit/Background/{DesignUUID}")]
[Authorize(Policy = "Edit Background Images")]
public class DesignBackgroundEdit : ComponentBase
{
	[Inject]
	public ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2.IDesignCollectionEditorServiceV2 designCollectionEditorService
	{
		get; set;
	} = default!;

	[Parameter]
	public required string DesignUUID
	{
		get; set;
	}

	[Inject]
	public ZenroRo.Elite.TotalClient.Abstractions.Navigation.IEliteNavigationService eliteNavigationService
	{
		get; set;
	} = default!;

	/// <summary>
	/// Reassigned on every parameter change; it holds the fast-forwarded key once
	/// OnParametersSetAsync has finished.
	/// </summary>
	private DesignCompositeKeyDTOV2 key = default!;


	private Func<DesignCompositeKeyDTOV2, Task<MediaDTOV2?>> GetMediaFunc = default!;

	/// <summary>
	/// The decoded key is assigned before the first await. If FastForwardDesignKeyContentAsync does
	/// not finish synchronously, Blazor renders once in between. SlideEdit then receives the
	/// decoded key, not the fast-forwarded one, and on the first parameter set GetMediaFunc is
	/// still null.
	/// </summary>
	protected override async Task OnParametersSetAsync()
	{
		key = designCollectionEditorService.DecodeDesignKey(DesignUUID);
		key = await designCollectionEditorService.FastForwardDesignKeyContentAsync(key);

		// Looks the design up by the collection UUID in the key it is given, not by DesignUUID,
		// and returns its Background, which may be null.
		GetMediaFunc = async (x) =>
		{

			var design = await designCollectionEditorService.GetDesignAsync(x.DesignKey.DesignCollectionUUID);
			return design.Background;

		};


		await base.OnParametersSetAsync();
	}

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		RenderFragment editMediaLabel = content => content.AddMarkupContent(13, "\r\n        Edit Media\r\n    ");

		RenderFragment crumbs = content =>
		{
			content.OpenComponent<HomeBreadcrumbItem>(2);
			content.CloseComponent();
			content.AddMarkupContent(3, "\r\n    ");
			content.OpenComponent<DesignCollectionBreadcrumbItem>(4);
			content.CloseComponent();
			content.AddMarkupContent(5, "\r\n    ");
			content.OpenComponent<DesignCollectionListBreadcrumbItem>(6);
			content.CloseComponent();
			content.AddMarkupContent(7, "\r\n    ");
			content.OpenComponent<DesignCollectionDetailsBreadcrumbItem>(8);
			content.AddComponentParameter(9, "DisableNavigation", true);
			content.CloseComponent();
			content.AddMarkupContent(10, "\r\n    ");
			content.OpenComponent<FluentBreadcrumbItem>(11);
			content.AddAttribute(12, "ChildContent", editMediaLabel);
			content.CloseComponent();
		};

		RenderFragment title = content => content.AddContent(17, UIApp.PageTitle("Edit Background Image"));

		builder.OpenComponent<FluentBreadcrumb>(0);
		builder.AddAttribute(1, "ChildContent", crumbs);
		builder.CloseComponent();
		builder.AddMarkupContent(14, "\r\n\r\n");

		builder.OpenComponent<PageTitle>(15);
		builder.AddAttribute(16, "ChildContent", title);
		builder.CloseComponent();
		builder.AddMarkupContent(18, "\r\n<br>\r\n");

		builder.OpenComponent<SlideEdit>(19);
		builder.AddComponentParameter(20, "DesignCompositeKey", key);
		builder.AddComponentParameter(21, "GetMediaFunc", GetMediaFunc);
		builder.AddComponentParameter(22, "ForceJPG", true);
		builder.CloseComponent();
	}
}
