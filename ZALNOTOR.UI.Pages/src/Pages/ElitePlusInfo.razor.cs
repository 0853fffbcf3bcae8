/*
 * A routed documentation page that renders a markdown file. The file is loaded from this
 * assembly's static web assets through MarkdownSection. Once the markdown is converted, the page
 * calls a cascaded callback so that a surrounding table of contents can rebuild itself.
 */
using System.Reflection;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using ZALNOTOR.UI.Pages.Components;

#pragma warning disable 1591

namespace ZALNOTOR.UI.Pages.Pages
{
    [Route("/ECM/Docs/ElitePlusInfo")]
    public class ElitePlusInfo : ComponentBase
    {
        /// <summary>
        /// Supplied by an ancestor as a cascading value; if none is supplied, it is the default
        /// EventCallback.
        /// </summary>
        [CascadingParameter]
        public EventCallback OnRefreshTableOfContents { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder => titleBuilder.AddContent(2, "Elite Plus Information")));
            builder.CloseComponent();
            builder.AddMarkupContent(3, "\r\n");
            builder.OpenComponent<MarkdownSection>(4);
            // The path follows the "./_content/{assembly name}/" static asset layout. The assembly
            // name is read at render time, so renaming the assembly changes the URL.
            builder.AddComponentParameter(5, "FromAsset", "./_content/" + Assembly.GetExecutingAssembly().GetName().Name + "/docs/ElitePlusInfo.md");
            builder.AddComponentParameter(6, "OnContentConverted", EventCallback.Factory.Create(this, RefreshTableOfContents));
            builder.CloseComponent();
        }

        private async Task RefreshTableOfContents()
        {
            // This forwards the conversion event to whichever ancestor cascaded the callback.
            await OnRefreshTableOfContents.InvokeAsync();
        }
    }
}
