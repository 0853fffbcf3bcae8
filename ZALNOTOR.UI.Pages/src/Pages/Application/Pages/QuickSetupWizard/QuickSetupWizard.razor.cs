/*
 * Quick setup page limited to the "Maintenance and Troubleshooting" policy: it sets the title,
 * writes a heading and renders QuickSetupFluentWizard. The nested attribute forces the page into
 * interactive server rendering.
 */
using ZALNOTOR.UI.Components.Components.QuickSetupWizard;
using ZALNOTOR.UI.Pages.Components;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components;

namespace ZALNOTOR.UI.Pages.Pages.Application.Pages.QuickSetupWizard
{
    [Route("/QuickSetup")]
    [Authorize("Maintenance and Troubleshooting")]
    [QuickSetupWizard.InteractiveServerRenderModeAttribute]
    public class QuickSetupWizard : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, UIApp.PageTitle("Quick Setup"))));
            builder.CloseComponent();

            builder.AddMarkupContent(3, "<h3>Quick Setup</h3>");

            builder.OpenComponent<QuickSetupFluentWizard>(4);
            builder.CloseComponent();
        }

        /// <summary>
        /// Supplies RenderMode.InteractiveServer through the Mode override; it is private and
        /// nested, so it is referred to by its qualified name on the enclosing class and cannot be
        /// used outside it.
        /// </summary>
        private sealed class InteractiveServerRenderModeAttribute : RenderModeAttribute
        {
            public override IComponentRenderMode Mode => RenderMode.InteractiveServer;
        }
    }
}
