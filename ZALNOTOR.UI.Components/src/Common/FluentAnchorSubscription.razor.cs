/*
 * Adds no markup of its own: the render override only calls the ComponentBase default, which emits
 * nothing.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.FluentUI.AspNetCore.Components;

namespace ZALNOTOR.UI.Components.Components.Common;

public class FluentAnchorSubscription : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        base.BuildRenderTree(__builder);
    }
}
