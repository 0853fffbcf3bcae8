/*
 * Renders one scheduled message inside a control's area: a video for VLC content, a green
 * placeholder with a flash icon for VNC content, or a plain image otherwise, each sized to the
 * control's location. The media source is resolved while parameters are applied rather than during
 * rendering. It is recomputed only when a different message arrives. A style block for the
 * foreign-object hover classes is emitted first on every render.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;

using Microsoft.AspNetCore.Components.CompilerServices;
using Microsoft.AspNetCore.Components.Rendering;

namespace ZALNOTOR.UI.Components.Components.Controls
{
	public class SvgScheduledMessageControlComponent : SvgBaseControlComponent
	{
		string? backgroundimagesrc;

		[Inject]
		ILogger<SvgScheduledMessageControlComponent> logger { get; set; } = null!;

		[Inject]
		IDesignCollectionEditorServiceV2 EditorService { get; set; } = null!;

		[Parameter]
		public ScheduledMessageDTOV2? ScheduledMessage { get; set; }
		/// <summary>
		/// Holds the message whose media was last resolved, compared with incoming messages to skip
		/// repeat work.
		/// </summary>
		ScheduledMessageDTOV2? LastScheduledMessage { get; set; }


		public override async Task SetParametersAsync(ParameterView parameters)
		{
			// Assigns the incoming parameters to properties first, so ScheduledMessage already
			// holds the new value when InitEverything reads it.
			parameters.SetParameterProperties(this);

			if (parameters.TryGetValue<ScheduledMessageDTOV2>(nameof(ScheduledMessage), out ScheduledMessageDTOV2? ScheduledMessageParm))
			{
				await InitEverything(ScheduledMessageParm!, false);
			}

			// Passing ParameterView.Empty runs the base lifecycle and render without assigning the
			// parameters a second time.
			await base.SetParametersAsync(ParameterView.Empty);
		}


		Task InitEverything(ScheduledMessageDTOV2 ScheduledMessageParm, Boolean force, CancellationToken cancellationToken = default)
		{
			// Unless force is set, a message equal to the last one returns at once and keeps the
			// current background source.
			if (!force && LastScheduledMessage == ScheduledMessageParm) { return Task.CompletedTask; }
			// Records the message before resolving its media. The URL comes from the media's UUID,
			// and with no media the source is null, so rendering stops after the style block.
			LastScheduledMessage = ScheduledMessageParm;


			//Init Background Image
			if (ScheduledMessage?.Media != null)
				backgroundimagesrc = eliteNavigationService.GetDesignCollectionMedia(ScheduledMessage.Media.MediaUUID);
			else
				backgroundimagesrc = null;

			return Task.CompletedTask;
		}

		protected override void BuildRenderTree(RenderTreeBuilder __builder)
		{
			// Sets opacity transitions for the foreign-object classes: the control class stays
			// fully opaque, while the overlay class sits at 0.25 and rises to 1.0 on hover.
			const string WhiteShadow = """
				<style type="text/css">
					.foreign-object-control {
						transition: transform 250ms, opacity 400ms, stroke 250ms;
						opacity: 1.0
					}

						.foreign-object-control:hover {
							opacity: 1.0;
						}

					.foreign-object-control-overlay {
						transition: transform 250ms, opacity 400ms, stroke 250ms;
						opacity: 0.25
					}

						.foreign-object-control-overlay:hover {
							opacity: 1.0;
						}
				</style>
				""";

			__builder.AddMarkupContent(0, WhiteShadow);

			if (backgroundimagesrc != null)
			{
				// VLC content plays as a looping, muted, autoplaying video wrapped in a
				// foreignObject, so HTML can sit inside the SVG. Browsers generally permit
				// autoplay only when muted.
				if (ScheduledMessage?.DisplayElementType == ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements.DisplayElementTypes.VLC)
				{
					__builder.OpenElement(1, "foreignObject");
					__builder.AddAttribute(2, "class", "foreign-object-control");
					__builder.AddAttribute(3, "x", "0");
					__builder.AddAttribute(4, "y", "0");
					__builder.AddAttribute(5, "width", Control.Location.Width);
					__builder.AddAttribute(6, "height", Control.Location.Height);
					__builder.OpenElement(7, "video");
					__builder.AddAttribute(8, "width", Control.Location.Width);
					__builder.AddAttribute(9, "height", Control.Location.Height);
					__builder.AddAttribute(10, "autoplay", "autoplay");
					__builder.AddAttribute(11, "loop", "loop");
					__builder.AddAttribute(12, "muted", "muted");
					__builder.OpenElement(13, "source");
					// The video and image sources come from the message's own media.
					__builder.AddAttribute(14, "src", backgroundimagesrc);
					__builder.CloseElement(); // Close source element
					__builder.AddMarkupContent(15, "\r\n\t\t\t\tYour browser does not support HTML video.\r\n\t\t\t");
					__builder.CloseElement(); // Close video element
					__builder.CloseElement(); // Close foreignObject element
				}
				else if (ScheduledMessage?.DisplayElementType == ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements.DisplayElementTypes.VNC)
				{
					__builder.OpenElement(16, "rect");
					__builder.AddAttribute(17, "rx", "0");
					__builder.AddAttribute(18, "ry", "0");
					__builder.AddAttribute(19, "width", Control.Location.Width);
					__builder.AddAttribute(20, "height", Control.Location.Height);
					__builder.AddAttribute(21, "style", "fill:green;stroke:black;stroke-width:2;opacity:0.5");
					__builder.CloseElement();

					__builder.AddMarkupContent(22, "<text x=\"0\" y=\"0\" fill=\"White\" style=\"font-size:xxlarge\"><tspan dy=\"1em\" x=\"1em\">Flash Content</tspan></text>\r\n\t\t\r\n\t\t");
					__builder.OpenElement(23, "g");
					// Offsets the icon by a quarter of each dimension and sizes it to half the
					// smaller side. A 400×200 control gives translate(100,50) and FitWidth 100,
					// since the minimum is cast to Int32 before the integer division.
					__builder.AddAttribute(24, "transform", $"translate({Control.Location.Width / 4},{Control.Location.Height / 4})");
					__builder.OpenComponent<FlashIcon>(25);
					__builder.AddComponentParameter(26, "FitWidth", (Int32)Math.Min(Control.Location.Width, Control.Location.Height) / 2);
					__builder.CloseComponent();
					__builder.CloseElement(); // Close g element
				}
				else
				{
					__builder.OpenElement(27, "g");
					__builder.OpenElement(28, "image");
					__builder.AddAttribute(29, "href", backgroundimagesrc);
					__builder.AddAttribute(30, "width", Control.Location.Width);
					__builder.AddAttribute(31, "height", Control.Location.Height);

					__builder.CloseElement();
					__builder.CloseElement(); // Close g element
				}
			}
		}
	}
}
