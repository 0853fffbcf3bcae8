/*
 * Renders a custom page-script element whose src attribute comes from the Src parameter, which
 * callers are expected to supply.
 */
using Microsoft.AspNetCore.Components;

namespace ZenroRo.FluentUI.Common
{
    public class PageScript : ComponentBase
    {
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "page-script");
            __builder.AddAttribute(1, "src", Src);
            __builder.CloseElement();
        }

        [Parameter]
        [EditorRequired]
        public string? Src { get; set; }
    }
}
