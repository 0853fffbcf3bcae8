using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.FluentUI.AspNetCore.Components;

namespace ZALNOTOR.ControlPanel.UI.Components.Shared;

/// <summary>
/// Dialog body showing a message; the dialog's own buttons carry the answer.
/// </summary>
public class MessageBoxDialog : ComponentBase, IDialogContentComponent<string>
{
    [Parameter]
    public string Content { get; set; } = string.Empty;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FluentDialogBody>(0);
        builder.AddComponentParameter(1, "ChildContent", (RenderFragment)(body => body.AddContent(0, Content)));
        builder.CloseComponent();
    }
}
