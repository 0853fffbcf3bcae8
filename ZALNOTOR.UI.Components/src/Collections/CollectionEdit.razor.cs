/*
 * Renders the editing page for one design collection, building the render tree in code rather than
 * markup. OnParametersSetAsync loads the collection and its design by the UUID parameter. Until
 * the design arrives, a progress ring shows. A missing or readonly collection gets a denial label
 * instead. Otherwise a toolbar and a card are drawn: a title, a preview hosted in
 * DesignViewerComponent, and a list of editable controls read back from that viewer through a
 * captured reference. Picking a control in the preview, or following its anchor in the list, leads
 * to that control's edit URL.
 */
using Microsoft.Extensions.Primitives;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using ZenroRo.FluentUI.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.FluentUI.AspNetCore.Components;
using ZALNOTOR.UI.Components.Components.Controls;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ZALNOTOR.UI.Components.Components.Collections.Dialogs;
using Icons = Microsoft.FluentUI.AspNetCore.Components.Icons;

namespace ZALNOTOR.UI.Components.Components.Collections;


/// <summary>
/// Applies the nested attribute below, so the component runs interactively on the server with
/// prerendering turned off.
/// </summary>
[CollectionEdit.PrivateComponentRenderMode]
public class CollectionEdit : ComponentBase
{
	[Inject]
	private NavigationManager Navigation{  get; set; } = default!;

	[Inject]
	public IDesignCollectionServiceV2 designCollectionServiceV2 { get; set; } = default!;

	[Inject]
	public IDesignCollectionEditorServiceV2 designCollectionEditorServiceV2 { get; set; } = default!;

	[Inject]
	public IEliteNavigationService eliteNavigationService { get; set; } = default!;

	[Inject]
	private ICollectionEditDialogFactory CollectionEditDialogFactory { get; set; } = default!;

	[Parameter]
	public required string DesignCollectionUUID { get; set; }
	
	/// <summary>
	/// Besides storing the selector, the setter copies its Letter into SelectedTabId, so the two
	/// always change together when assigned through this property.
	/// </summary>
	private ControlSelector selectedControl
	{
		get => selectedControl1;
		set
		{
			selectedControl1 = value;
			SelectedTabId = value.Letter;
		}
	}


	#region Private Properties

	/// <summary>
	/// Starts as null despite the default! marker; BuildRenderTree relies on that null to show the
	/// loading ring until OnParametersSetAsync fills it.
	/// </summary>
	private DesignDTOV2 design { get; set; } = default!;	
	private DesignCollectionDTOV2 designCollection { get; set; } = default!;
	private DesignViewerComponent? _designViewerComponent;
	private string SelectedTabId { get; set; } = string.Empty;
	private ControlSelector selectedControl1;
	

	#endregion


	#region Private Methods

	/// <summary>
	/// Runs on every parameter set, so a new DesignCollectionUUID reloads both objects. The
	/// collection is fetched first and then the design, one after the other, and neither fetch can
	/// be cancelled.
	/// </summary>
	protected override async Task OnParametersSetAsync()
	{
			this.designCollection = await designCollectionServiceV2.GetDesignCollectionAsync(this.DesignCollectionUUID, CancellationToken.None);
			this.design = await designCollectionEditorServiceV2.GetDesignAsync(this.DesignCollectionUUID, CancellationToken.None);
			
			// Queues a re-render through the dispatcher so the freshly loaded objects replace the
			// loading ring.
			this.InvokeAsync(StateHasChanged);

		await base.OnParametersSetAsync();
	}    

	#endregion


	#region Private Methods

	/// <summary>
	/// Hands the loaded collection to the dialog factory's color picker; nothing here reads a
	/// result back from the dialog.
	/// </summary>
	private async Task DoChangeColor()
	{
		await CollectionEditDialogFactory.OpenColorPickerDialogAsync(this.designCollection, CancellationToken.None);
	}
	
	#endregion


	#region Rendering

	/// <summary>
	/// The checks run in order. The design must load first, so even a readonly collection shows the
	/// ring while loading. Only a loaded, writable collection reaches the toolbar and card.
	/// </summary>
	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		if (design == null)
		{
			builder.OpenComponent<FluentProgressRing>(0);
			builder.CloseComponent();
			return;
		}

		// A null collection is treated the same as a readonly one, so the page never renders
		// editing tools without collection data.
		if (designCollection == null || designCollection.DesignCollectionReadonly)
		{
			builder.OpenComponent<FluentLabel>(1);
			builder.AddComponentParameter(2, "Typo", Typography.HeroTitle);
			builder.AddComponentParameter(3, "ChildContent", Text("Access denied - Design Library is readonly"));
			builder.CloseComponent();
			return;
		}

		RenderToolbar(builder);
		RenderDesignCard(builder);
	}

	/// <summary>
	/// Wraps a plain string as a fragment so it can be passed wherever a ChildContent parameter
	/// expects a RenderFragment.
	/// </summary>
	private static RenderFragment Text(string text) => b => b.AddContent(0, text);

	/// <summary>
	/// Builds three toolbar entries. The image anchor and the color button use secure components
	/// given the "Admin" policy. The return anchor has no policy and links to the collection's
	/// details area.
	/// </summary>
	private void RenderToolbar(RenderTreeBuilder builder)
	{
		builder.OpenComponent<FluentToolbar>(10);
		builder.AddComponentParameter(11, "ChildContent", (RenderFragment)(toolbar =>
		{
			toolbar.OpenComponent<FluentSecureAnchor>(0);
			toolbar.AddComponentParameter(1, "Policy", "Admin");
			// The link is derived from the design's encoded key, so it depends on design being
			// non-null, which BuildRenderTree already guarantees.
			toolbar.AddComponentParameter(2, "Href", eliteNavigationService.GetDesignBackgroundImageCEPaint(designCollectionEditorServiceV2.EncodeDesignKey(design)));
			toolbar.AddComponentParameter(3, "IconStart", (Icon)new Icons.Regular.Size16.ImageEdit());
			toolbar.AddComponentParameter(4, "ChildContent", Text("Edit Background Image"));
			toolbar.CloseComponent();

			toolbar.OpenComponent<FluentSecureButton>(10);
			toolbar.AddComponentParameter(11, "Policy", "Admin");
			toolbar.AddComponentParameter(12, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, DoChangeColor));
			toolbar.AddComponentParameter(13, "IconStart", (Icon)new Icons.Regular.Size16.Color());
			toolbar.AddComponentParameter(14, "ChildContent", Text("Set Background to Color"));
			toolbar.CloseComponent();

			toolbar.OpenComponent<FluentAnchor>(20);
			toolbar.AddComponentParameter(21, "IconStart", (Icon)new Icons.Regular.Size20.ArrowHookUpLeft());
			toolbar.AddComponentParameter(22, "Href", eliteNavigationService.GetAreaDetails("DesignLibraries", DesignCollectionUUID));
			toolbar.AddComponentParameter(23, "ChildContent", Text("Return to Design Details"));
			toolbar.CloseComponent();
		}));
		builder.CloseComponent();
	}

	private void RenderDesignCard(RenderTreeBuilder builder)
	{
		builder.OpenComponent<FluentCard>(20);
		builder.AddComponentParameter(21, "Height", "fit-content");
		builder.AddComponentParameter(22, "ChildContent", (RenderFragment)(card =>
		{
			card.OpenComponent<FluentGrid>(0);
			card.AddComponentParameter(1, "Spacing", 1);
			card.AddComponentParameter(2, "Justify", JustifyContent.FlexStart);
			card.AddComponentParameter(3, "ChildContent", (RenderFragment)(grid =>
			{
				// On a 12-column grid the title always spans the full width. From the md
				// breakpoint up, the preview takes 8 columns and the control list 4, i.e. two
				// thirds and one third; below it each takes the full 12.
				RenderGridItem(grid, 0, 12, null, RenderTitle);
				RenderGridItem(grid, 10, 12, 8, b => RenderCaptionedCard(b, "Preview:", "background-color: var(--neutral-layer-1);", RenderPreview));
				RenderGridItem(grid, 20, 12, 4, b => RenderCaptionedCard(b, "Editable Controls:", "background-color: var(--neutral-layer-1)", RenderEditableControls));
			}));
			card.CloseComponent();
		}));
		builder.CloseComponent();
	}

	/// <summary>
	/// Uses sequence through sequence+3 for its frames, which is why callers pass starts of 0, 10
	/// and 20 that cannot overlap. With md null, only xs and ChildContent are added, e.g. the title
	/// item gets xs 12 alone.
	/// </summary>
	private static void RenderGridItem(RenderTreeBuilder builder, int sequence, int xs, int? md, RenderFragment content)
	{
		builder.OpenComponent<FluentGridItem>(sequence);
		builder.AddComponentParameter(sequence + 1, "xs", (int?)xs);
		if (md.HasValue)
		{
			builder.AddComponentParameter(sequence + 2, "md", md);
		}
		builder.AddComponentParameter(sequence + 3, "ChildContent", content);
		builder.CloseComponent();
	}

	private void RenderTitle(RenderTreeBuilder builder)
	{
		builder.OpenComponent<FluentLabel>(0);
		builder.AddComponentParameter(1, "Typo", Typography.PageTitle);
		// A null design name renders as an empty title rather than failing.
		builder.AddComponentParameter(2, "ChildContent", Text(design.Name ?? string.Empty));
		builder.CloseComponent();
	}

	/// <summary>
	/// Stacks a caption label above a minimal card that fills the remaining height. Callers supply
	/// the card's background style and its content.
	/// </summary>
	private static void RenderCaptionedCard(RenderTreeBuilder builder, string caption, string cardStyle, RenderFragment content)
	{
		builder.OpenComponent<FluentStack>(0);
		builder.AddComponentParameter(1, "Style", "height:100%;");
		builder.AddComponentParameter(2, "Orientation", Orientation.Vertical);
		builder.AddComponentParameter(3, "VerticalAlignment", VerticalAlignment.Bottom);
		builder.AddComponentParameter(4, "ChildContent", (RenderFragment)(stack =>
		{
			stack.OpenComponent<FluentLabel>(0);
			stack.AddComponentParameter(1, "Typo", Typography.H4);
			stack.AddComponentParameter(2, "ChildContent", Text(caption));
			stack.CloseComponent();

			stack.OpenComponent<FluentCard>(10);
			stack.AddComponentParameter(11, "Height", "100%");
			stack.AddComponentParameter(12, "MinimalStyle", true);
			stack.AddComponentParameter(13, "Style", cardStyle);
			stack.AddComponentParameter(14, "ChildContent", content);
			stack.CloseComponent();
		}));
		builder.CloseComponent();
	}

	/// <summary>
	/// The ErrorBoundary keeps an exception in the viewer from taking down the whole page.
	/// </summary>
	private void RenderPreview(RenderTreeBuilder builder)
	{
		builder.OpenComponent<FluentStack>(0);
		builder.AddComponentParameter(1, "HorizontalAlignment", HorizontalAlignment.Center);
		builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(stack =>
		{
			stack.OpenComponent<ErrorBoundary>(0);
			stack.AddComponentParameter(1, "ChildContent", (RenderFragment)(boundary =>
			{
				boundary.OpenComponent<DesignViewerComponent>(0);
				boundary.AddComponentParameter(1, "SelectableControlsChanged",
					EventCallback.Factory.Create<IReadOnlyList<ControlSelector>>(this, _ => { InvokeAsync(StateHasChanged); }));
				boundary.AddComponentParameter(2, "Design", design);
				boundary.AddComponentParameter(3, "SelectedControlChanged",
					EventCallback.Factory.Create<ControlSelector>(this, x => { Navigation.NavigateTo(eliteNavigationService.GetControlEditURL(x.DesignControlEncodedKey), false, false); }));
				// The reference is only assigned once the viewer has rendered, so the first pass
				// of the control list sees null and lists nothing.
				boundary.AddComponentReferenceCapture(4, value => _designViewerComponent = (DesignViewerComponent)value);
				boundary.CloseComponent();
			}));
			stack.CloseComponent();
		}));
		builder.CloseComponent();
	}

	private void RenderEditableControls(RenderTreeBuilder builder)
	{
		builder.OpenComponent<FluentStack>(0);
		builder.AddComponentParameter(1, "Orientation", Orientation.Vertical);
		builder.AddComponentParameter(2, "Style", "height:100%");
		builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(stack =>
		{
			stack.OpenComponent<ErrorBoundary>(0);
			// The list sits inside its own ErrorBoundary, so a failure building it does not affect
			// the preview.
			stack.AddComponentParameter(1, "ChildContent", (RenderFragment)RenderControlList);
			stack.CloseComponent();

			// This empty flex-grow div takes up the spare height, pushing the px footnote to the
			// bottom of the stack.
			stack.AddMarkupContent(10, "<div style=\"flex-grow:1\"></div>");

			stack.OpenComponent<FluentLabel>(20);
			stack.AddComponentParameter(21, "Typo", Typography.Body);
			stack.AddComponentParameter(22, "Style", "font-size:0.85em;");
			stack.AddComponentParameter(23, "ChildContent", Text("* px = pixels"));
			stack.CloseComponent();
		}));
		builder.CloseComponent();
	}

	private void RenderControlList(RenderTreeBuilder builder)
	{
		// A viewer that is not yet captured yields an empty list, so no anchors render.
		foreach (var selector in _designViewerComponent?.SelectableControls ?? Array.Empty<ControlSelector>())
		{
			builder.OpenComponent<FluentAnchor>(0);
			builder.AddComponentParameter(1, "Style", "width:100%;height:auto");
			builder.AddComponentParameter(2, "Href", eliteNavigationService.GetControlEditURL(selector.DesignControlEncodedKey));
			builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(anchor =>
			{
				anchor.OpenComponent<FluentStack>(0);
				anchor.AddComponentParameter(1, "Orientation", Orientation.Vertical);
				anchor.AddComponentParameter(2, "HorizontalAlignment", HorizontalAlignment.Left);
				anchor.AddComponentParameter(3, "VerticalGap", (int?)0);
				anchor.AddComponentParameter(4, "ChildContent", (RenderFragment)(stack =>
				{
					stack.OpenComponent<FluentLabel>(0);
					stack.AddComponentParameter(1, "Style", "padding-top:6px;white-space:normal");
					// Prefixes the name with its letter, e.g. Letter "A" and Name "Logo" give "(A)
					// Logo".
					stack.AddComponentParameter(2, "ChildContent", Text("(" + selector.Letter + ") " + selector.Name));
					stack.CloseComponent();

					// A missing control or location falls back to 0, so such an entry shows "0px ×
					// 0px" rather than throwing.
					var width = selector.Control?.Location?.Width ?? 0;
					var height = selector.Control?.Location?.Height ?? 0;

					stack.OpenComponent<FluentLabel>(10);
					stack.AddComponentParameter(11, "Style", "font-size:0.85em;");
					stack.AddComponentParameter(12, "ChildContent", (RenderFragment)(label =>
					{
						label.AddContent(0, "Graphic Dimensions (width x height): ");
						label.AddContent(1, $"{width}px × {height}px");
					}));
					stack.CloseComponent();
				}));
				anchor.CloseComponent();
			}));
			builder.CloseComponent();
		}
	}

	#endregion


	/// <summary>
	/// Nested so the render mode setting stays private to this component.
	/// </summary>
	private sealed class PrivateComponentRenderModeAttribute : RenderModeAttribute
	{
		/// <summary>
		/// Builds a fresh server render mode on each read, with prerender set to false.
		/// </summary>
		public override IComponentRenderMode Mode => new InteractiveServerRenderMode(false);
	}

}
