/*
 * Draws a time-and-date control as its preview text image sized to the control, or a "null"
 * heading when the control is not a TimeAndDateDTOV2.
 */
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;

using Microsoft.AspNetCore.Components.Rendering;

namespace ZALNOTOR.UI.Components.Components.Controls
{
	public class SvgTimeControlComponent : SvgBaseControlComponent
	{
		TimeAndDateDTOV2? TimeControl { get; set; }

		protected override void OnParametersSet()
		{
			// The as cast yields null for any other control type, which selects the heading branch
			// in BuildRenderTree.
			this.TimeControl = this.Control as TimeAndDateDTOV2;
			base.OnParametersSet();
		}
		protected override void BuildRenderTree(RenderTreeBuilder __builder)
		{
			if (TimeControl != null)
			{
				__builder.OpenElement(0, "g");
				__builder.OpenElement(1, "image");

				__builder.AddAttribute(2, "href", TimeControl.PreviewTextURL);
				__builder.AddAttribute(3, "width", Control.Location.Width);
				__builder.AddAttribute(4, "height", Control.Location.Height);

				__builder.CloseElement();

				__builder.CloseElement();
			}
			else
			{
				__builder.AddMarkupContent(5, "<h1>null</h1>");
			}
		}
	}
}
