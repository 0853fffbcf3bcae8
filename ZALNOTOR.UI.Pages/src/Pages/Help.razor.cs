/*
 * A routed help page, open to the "Read" policy, that renders a markdown file chosen by the topic
 * query string. An UnderConstruction notice follows it. DocsRelativeTopic filters the topic before
 * it is appended to the docs asset path. As in the other docs pages, the cascaded callback is
 * invoked once the markdown has been converted.
 */
using System;
using System.Reflection;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using ZALNOTOR.UI.Components.Components;
using ZALNOTOR.UI.Pages.Components;

#pragma warning disable 1591

namespace ZALNOTOR.UI.Pages.Pages
{
	[Authorize("Read")]
	[Route("/ECM/Help")]
	public class Help : ComponentBase
	{
		[CascadingParameter]
		public EventCallback OnRefreshTableOfContents { get; set; }

		/// <summary>
		/// Bound from the "topic" query parameter, and null when the query string does not contain
		/// it.
		/// </summary>
		[SupplyParameterFromQuery(Name = "topic")]
		public string? helpTopic { get; set; }

		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.OpenComponent<PageTitle>(0);
			builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder => titleBuilder.AddContent(2, "User Guide")));
			builder.CloseComponent();
			builder.AddMarkupContent(3, "\r\n\r\n");
			builder.OpenComponent<MarkdownSection>(4);
			// When DocsRelativeTopic returns null, string concatenation treats it as empty, so the
			// path ends in "/docs/".
			builder.AddComponentParameter(5, "FromAsset", "./_content/" + Assembly.GetExecutingAssembly().GetName().Name + "/docs/" + DocsRelativeTopic(helpTopic));
			builder.AddComponentParameter(6, "OnContentConverted", EventCallback.Factory.Create(this, RefreshTableOfContents));
			builder.CloseComponent();
			builder.AddMarkupContent(7, "\r\n\r\n");
			// This notice is rendered on every request, whatever the topic.
			builder.OpenComponent<UnderConstruction>(8);
			builder.CloseComponent();
		}

		private async Task RefreshTableOfContents()
		{
			await OnRefreshTableOfContents.InvokeAsync();
		}

		/// <summary>
		/// Percent-escapes are decoded and tabs, carriage returns and newlines are removed. The
		/// result is split on both slash kinds, and null is returned if any trimmed segment is
		/// "..". Otherwise the original, still-encoded topic is returned. For example,
		/// "a%2F..%2Fb.md" decodes to "a/../b.md" and yields null, while "intro.md" is returned
		/// unchanged.
		/// </summary>
		private static string? DocsRelativeTopic(string? topic)
		{
			// Null and empty topics pass through as they are.
			if (string.IsNullOrEmpty(topic))
				return topic;

			var decoded = Uri.UnescapeDataString(topic).Replace("\t", string.Empty).Replace("\r", string.Empty).Replace("\n", string.Empty);
			foreach (var segment in decoded.Split('/', '\\'))
			{
				if (segment.Trim() == "..")
					return null;
			}

			return topic;
		}
	}
}
