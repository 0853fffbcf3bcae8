/*
 * A routed debug page that renders a heading followed by the Havoc component, with no parameters.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Havoc = ZALNOTOR.UI.Components.Components.Debug.Havoc;

#pragma warning disable 1591

namespace ZALNOTOR.UI.Pages.Pages
{
	[Route("/debug")]
	public class Debug : ComponentBase
	{
		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.AddMarkupContent(0, "<h3>Debug</h3>\r\n");
			builder.OpenComponent<Havoc>(1);
			builder.CloseComponent();
		}
	}
}
