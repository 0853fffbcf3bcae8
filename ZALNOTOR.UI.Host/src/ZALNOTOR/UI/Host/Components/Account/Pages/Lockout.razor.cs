using ZALNOTOR.UI.Host.Components.Account.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace ZALNOTOR.UI.Host.Components.Account.Pages
{
	/// <summary>
	/// Locked out page, where the sign-in sends a user whose account is locked
	/// </summary>
	[Layout(typeof(AccountLayout))]
	[Route("/Account/Lockout")]
	public class Lockout : ComponentBase
	{
		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.OpenComponent<PageTitle>(0);
			builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Locked out")));
			builder.CloseComponent();
			builder.AddMarkupContent(3, "<h3>Locked out</h3>\r\n<p>This account has been locked out, please try again later.</p>");
		}
	}
}
