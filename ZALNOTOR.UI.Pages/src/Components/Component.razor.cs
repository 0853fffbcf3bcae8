/*
 * Renders a fixed block of markup naming the library that defines this component, and uses no
 * parameters or services.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ZALNOTOR.UI.Pages.Components
{
    public class Component : ComponentBase
    {
        /// <summary>
        /// Current component definition
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // The b- attribute ties these elements to the component's isolated stylesheet.
            __builder.AddMarkupContent(0, "<div class=\"my-component\" b-uahe262kb8>\r\n    This component is defined in the <strong b-uahe262kb8>ZALNOTOR.UI.Pages</strong> library.\r\n</div>");
        }
    }
}
