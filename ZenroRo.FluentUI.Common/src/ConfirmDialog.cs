using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.FluentUI.AspNetCore.Components;

namespace ZenroRo.FluentUI.Common;

/// <summary>
/// The question a <see cref="ConfirmDialog"/> asks.
/// </summary>
public record ConfirmModel(string Message);

/// <summary>
/// Dialog body that asks a yes/no question; the dialog's own buttons give the answer.
/// </summary>
public class ConfirmDialog : ComponentBase, IDialogContentComponent<ConfirmModel>
{
    [Parameter]
    public ConfirmModel Content { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FluentDialogBody>(0);
        builder.AddComponentParameter(1, "ChildContent", (RenderFragment)(body => body.AddContent(0, Content.Message)));
        builder.CloseComponent();
    }
}
