/*
 * Looks up the scheduled messages for a control and passes the first one, with the control, to
 * SvgScheduledMessageControlComponent. Until a message has loaded, nothing is rendered.
 */
using ZenroRo.Core.Tools.Tasks;
using Microsoft.AspNetCore.Components;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;

using Microsoft.AspNetCore.Components.Rendering;

namespace ZALNOTOR.UI.Components.Components.Controls
{
	public class SvgMessageControlComponent : SvgBaseControlComponent
	{
		[Inject]
		IDesignCollectionEditorServiceV2 EditorService { get; set; } = null!;


		ScheduledMessageDTOV2? scheduledmessage { get; set; }
		
		
		protected override Task OnParametersSetAsync()
		{
			// Loads only when the control changes. The load is not awaited, so the base call
			// returns at once, and the continuation re-renders through
			// InvokeAsync(StateHasChanged) once the message is set.
			if (Control != _lastControl)
			{
				_lastControl = Control;
				InitEverything().ContinueWithButThrowFaults(_ => InvokeAsync(StateHasChanged));
			}
			return base.OnParametersSetAsync();
		}


		private async Task InitEverything()
		{
			var msgs = await EditorService.GetScheduledMessagesAsync(Control);
			scheduledmessage = msgs.FirstOrDefault();
		}

		ControlDTOV2? _lastControl = null;
		String backgroundimagesrc { get; set; } = String.Empty;

		protected override void BuildRenderTree(RenderTreeBuilder __builder)
		{
			if (scheduledmessage != null)
			{
				__builder.OpenComponent<SvgScheduledMessageControlComponent>(0);
				__builder.AddComponentParameter(1, "Control", Control);
				__builder.AddComponentParameter(2, "ScheduledMessage", scheduledmessage);

				__builder.CloseComponent();
			}
		}
	}
}
