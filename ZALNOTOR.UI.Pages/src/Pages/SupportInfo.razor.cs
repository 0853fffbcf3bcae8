/*
 * A routed documentation page that renders the support information markdown from this assembly's
 * static web assets. After MarkdownSection converts the content, the page invokes a cascaded
 * callback so that an ancestor can refresh its table of contents.
 */
using System.Reflection;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using ZALNOTOR.UI.Pages.Components;

#pragma warning disable 1591

namespace ZALNOTOR.UI.Pages.Pages
{
	[Route("/ECM/Docs/SupportInfo")]
	public class SupportInfo : ComponentBase
	{
		/// <summary>
		/// This comes from an ancestor's cascading value; the default EventCallback is used when no
		/// ancestor provides one.
		/// </summary>
		[CascadingParameter]
		public EventCallback OnRefreshTableOfContents { get; set; }

		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.OpenComponent<PageTitle>(0);
			builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder => titleBuilder.AddContent(2, "Support Information")));
			builder.CloseComponent();
			builder.AddMarkupContent(3, "\r\n\r\n");
			builder.OpenComponent<MarkdownSection>(4);
			// The asset path is built from the running assembly's name, so it follows that name if
			// it changes.
			builder.AddComponentParameter(5, "FromAsset", "./_content/" + Assembly.GetExecutingAssembly().GetName().Name + "/docs/SupportInfo.md");
			builder.AddComponentParameter(6, "OnContentConverted", EventCallback.Factory.Create(this, RefreshTableOfContents));
			builder.CloseComponent();
		}

		private async Task RefreshTableOfContents()
		{
			// This passes the conversion event to the ancestor that cascaded the callback.
			await OnRefreshTableOfContents.InvokeAsync();
		}
	}
}
