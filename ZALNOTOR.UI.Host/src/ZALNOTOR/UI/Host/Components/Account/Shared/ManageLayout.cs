using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ZALNOTOR.UI.Host.Components.Account.Shared;

/// <summary>
/// Frame of the pages where signed-in users manage their own account.
/// </summary>
[Layout(typeof(AccountLayout))]
public class ManageLayout : LayoutComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<h2>Manage your account</h2>");
        builder.OpenElement(1, "div");
        builder.AddContent(2, Body);
        builder.CloseElement();
    }
}
