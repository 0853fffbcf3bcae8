/*
 * Renders the access-denied page inside the account layout. The page has a browser title, a
 * heading, an accent-styled link back to the root path and a StatusMessage component given no
 * parameters.
 */
using ZALNOTOR.UI.Host.Components.Account.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;

namespace ZALNOTOR.UI.Host.Components.Account.Pages
{
	/// <summary>
	/// Access denied page
	/// </summary>
	[Layout(typeof(AccountLayout))]
	[Route("/Account/AccessDenied")]
	public class InvalidUser : ComponentBase
	{
		/// <summary>
		/// Renders the title, a link back to the home page and the status message
		/// </summary>
		/// <param name="builder"></param>
		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			// Sequence numbers 0 to 11 stay fixed for each source position, including those inside
			// the nested title and anchor fragments, because the renderer diffs frames by them.
			builder.OpenComponent<PageTitle>(0);
			builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Access Denied")));
			builder.CloseComponent();
			builder.AddMarkupContent(3, "\r\n\r\n");
			builder.AddMarkupContent(4, "<h3>Access Denied</h3>\r\n\r\n");

			builder.OpenComponent<FluentAnchor>(5);
			builder.AddComponentParameter(6, "Appearance", (Appearance?)Appearance.Accent);
			builder.AddComponentParameter(7, "Href", "/");
			builder.AddAttribute(8, "ChildContent", (RenderFragment)(anchor => anchor.AddContent(9, " Return To Home ")));
			builder.CloseComponent();
			builder.AddMarkupContent(10, "\r\n\r\n");

			builder.OpenComponent<StatusMessage>(11);
			builder.CloseComponent();
		}
	}
}
