/*
 * Produces an empty render tree, because BuildRenderTree defers entirely to the ComponentBase
 * implementation, which writes no content.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.FluentUI.AspNetCore.Components;
using Microsoft.FluentUI.AspNetCore.Components.Icons.Regular;

namespace ZALNOTOR.UI.Components.Components.Common;

public class FluentLabelSubscription : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        base.BuildRenderTree(__builder);
    }
}
