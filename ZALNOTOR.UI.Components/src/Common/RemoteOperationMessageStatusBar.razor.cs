/*
 * Shows the state of a remote operation's task as one FluentMessageBar, chosen fresh on each
 * render. A successful task whose result has Success set gets the Success intent and
 * SuccessMessage, and a successful task without Success gets Warning and FailedMessage. A faulted
 * task gets Error with FauledMessage or the exception text. Any other state, including a canceled
 * task, gets Info and RunningMessage. The task is never awaited here, so the bar changes only when
 * the parent re-renders.
 */
using ZenroRo.Elite.TotalClient.Abstractions.RemoteServicesV2;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.FluentUI.AspNetCore.Components;

namespace ZALNOTOR.UI.Components.Components.Common;

public class RemoteOperationMessageStatusBar : ComponentBase
{
    [Parameter]
    public required Task<IRemoteOperationResultV2> RemoteOperationResult { get; set; }

    [Parameter]
    public required string Title { get; set; }

    [Parameter]
    public required RenderFragment SuccessMessage { get; set; }

    [Parameter]
    public required RenderFragment FailedMessage { get; set; }

    [Parameter]
    public required RenderFragment RunningMessage { get; set; }

    [Parameter]
    public RenderFragment? FauledMessage { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // A null task renders nothing at all.
        if (RemoteOperationResult == null)
            return;

        if (RemoteOperationResult.IsCompletedSuccessfully)
        {
            // Result is read only after IsCompletedSuccessfully is true, so the read cannot block.
            if (RemoteOperationResult.Result.Success)
                RenderMessageBar(builder, MessageIntent.Success, SuccessMessage);
            else
                RenderMessageBar(builder, MessageIntent.Warning, FailedMessage);
        }
        else if (RemoteOperationResult.IsFaulted)
        {
            // Exception is non-null once IsFaulted is true, which the null-forgiving operator
            // relies on.
            RenderMessageBar(builder, MessageIntent.Error,
                FauledMessage ?? (RenderFragment)(content => content.AddContent(0, RemoteOperationResult.Exception!.Message)));
        }
        else
        {
            RenderMessageBar(builder, MessageIntent.Info, RunningMessage);
        }
    }

    private void RenderMessageBar(RenderTreeBuilder builder, MessageIntent intent, RenderFragment? content)
    {
        builder.OpenComponent<FluentMessageBar>(0);
        builder.AddComponentParameter(1, "Title", Title);
        // The cast gives the value the nullable MessageIntent type that is passed as the Intent
        // parameter.
        builder.AddComponentParameter(2, "Intent", (MessageIntent?)intent);
        // The bar is forced visible whenever this component renders one.
        builder.AddComponentParameter(3, "Visible", true);
        builder.AddComponentParameter(4, "ChildContent", content);
        builder.CloseComponent();
    }
}
