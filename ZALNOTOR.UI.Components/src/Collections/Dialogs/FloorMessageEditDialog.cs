using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.FluentUI.AspNetCore.Components;

namespace ZALNOTOR.UI.Components.Components.Collections.Dialogs;

/// <summary>
/// Dialog body that edits the text lines of a floor message, one line per row.
/// </summary>
public class FloorMessageEditDialog : ComponentBase, IDialogContentComponent<FloorMessageEditDialog.FloorMessageContent>
{
    /// <summary>
    /// The lines being edited and, once saved, the key of the updated message.
    /// </summary>
    public class FloorMessageContent
    {
        public string Messages { get; set; } = string.Empty;

        public IDesignControlMessageCompositeKey? DesignControlMessageCompositeKey { get; set; }
    }

    [Parameter]
    public FloorMessageContent Content { get; set; } = new();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FluentDialogBody>(0);
        builder.AddComponentParameter(1, "ChildContent", (RenderFragment)(body =>
        {
            body.OpenComponent<FluentTextArea>(0);
            body.AddComponentParameter(1, "Label", "Messages (one per line)");
            body.AddComponentParameter(2, "Rows", 8);
            body.AddComponentParameter(3, "Style", "width: 100%;");
            body.AddComponentParameter(4, "Value", Content.Messages);
            body.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<string?>(this, value => Content.Messages = value ?? string.Empty));
            body.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
