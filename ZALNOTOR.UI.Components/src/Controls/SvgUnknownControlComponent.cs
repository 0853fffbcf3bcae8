/*
 * Marks a control that has no specific renderer with a red, half-transparent rectangle the size of
 * its location, followed by a debug text component for that control.
 */
using Microsoft.AspNetCore.Components.Rendering;

namespace ZALNOTOR.UI.Components.Components.Controls;

public class SvgUnknownControlComponent : SvgBaseControlComponent
{
	protected override void BuildRenderTree(RenderTreeBuilder __builder)
	{
		// Zero corner radii keep the rectangle's corners square.
		__builder.OpenElement(0, "rect");
		__builder.AddAttribute(1, "rx", "0");
		__builder.AddAttribute(2, "ry", "0");
		__builder.AddAttribute(3, "width", Control.Location.Width);
		__builder.AddAttribute(4, "height", Control.Location.Height);
		__builder.AddAttribute(5, "style", "fill:red;stroke:black;stroke-width:2;opacity:0.5");
		__builder.CloseElement();
		__builder.AddMarkupContent(6, "\r\n");

		__builder.OpenComponent<SvgDebugTextComponent>(7);
		__builder.AddComponentParameter(8, "Control", Control);
		__builder.CloseComponent();
	}
}
