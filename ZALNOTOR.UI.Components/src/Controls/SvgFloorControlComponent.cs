/*
 * Renders a floor control as SVG. When the parameters bring a new floor control, it loads that
 * floor's messages from the editor service. It then draws the first message after any leading
 * zero-ordinal ones, either as an image sized to the control or as a "No Floor" label. The loaded
 * messages are kept between renders, so only a change of control triggers another fetch.
 */
using Microsoft.AspNetCore.Components;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;

using Microsoft.AspNetCore.Components.Rendering;

namespace ZALNOTOR.UI.Components.Components.Controls
{
	public class SvgFloorControlComponent : SvgBaseControlComponent
	{
		[Inject]
		IDesignCollectionEditorServiceV2 designCollectionEditorServiceV2 { get; set; } = null!;


		/// <summary>
		/// Starts empty, so a render that happens while the first fetch is still pending draws only
		/// an empty group.
		/// </summary>
		FloorMessageDTOV2[] floorMessages = [];

		FloorControlDTOV2? FloorControl { get; set; }
		FloorControlDTOV2? LastFloorControl { get; set; }

		protected override async Task OnParametersSetAsync()
		{
			if (this.Control is not FloorControlDTOV2)
				throw new ArgumentException("Control must be of type FloorControlDTOV2");
			FloorControl = Control as FloorControlDTOV2;

			// Fetches only when the control differs from the last one seen, so re-renders with the
			// same control reuse floorMessages.
			if (FloorControl != LastFloorControl)
			{
				LastFloorControl = FloorControl;

				floorMessages = await designCollectionEditorServiceV2.GetFloorMessagesAsync(FloorControl);
			}

			await base.OnParametersSetAsync();
		}

		protected override void BuildRenderTree(RenderTreeBuilder __builder)
		{
			if (FloorControl != null)
			{
				__builder.OpenElement(0, "g");

				//Actual content of the message to display
				if (floorMessages.Any())
				{
					// SkipWhile drops leading messages with FloorOrdinal 0 and Take(1) keeps the
					// next one: ordinals 0,0,3,1 render only the message with ordinal 3, and if
					// all are 0 the group stays empty.
					foreach (var msg in floorMessages.SkipWhile(x => x.FloorOrdinal == 0).Take(1))
					{
						if (msg.Media?.MediaType == ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements.DisplayElementTypes.CIFS)
						{
							__builder.OpenElement(1, "image");
							__builder.AddAttribute(2, "href", eliteNavigationService.GetDesignCollectionMedia(msg.Media!.MediaUUID));
							__builder.AddAttribute(3, "width", Control.Location.Width);
							__builder.AddAttribute(4, "height", Control.Location.Height);
							__builder.CloseElement();
						}
						else if (msg.Text.Any())//Has text
						{
							__builder.OpenElement(5, "image");
							__builder.AddAttribute(6, "href", msg.PreviewTextURL);
							__builder.AddAttribute(7, "width", Control.Location.Width);
							__builder.AddAttribute(8, "height", Control.Location.Height);
							__builder.CloseElement();
						}
						else//Empty / blank floor
						{
							__builder.AddContent(9, "No Floor");
						}
					}
				}
				__builder.CloseElement();
			}
			else
			{
				__builder.OpenComponent<SvgDebugTextComponent>(10);
				__builder.AddComponentParameter(11, "Control", Control);

				__builder.CloseComponent();
			}
		}
	}
}
