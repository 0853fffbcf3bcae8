/*
 * Renders one Fluent UI breadcrumb entry labelled Design Libraries Overview that links to the
 * overview of the DesignLibraries area. The link target comes from the injected navigation service
 * on each render. When DisableNavigation is set, the entry is rendered with a null Href instead.
 */
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ZALNOTOR.UI.Pages.Components.Breadcrumbs
{
    public class DesignCollectionBreadcrumbItem : ComponentBase, IECMBreadcrumbItem
    {
        #region Injection

        [Inject]
        private IEliteNavigationService _eliteNavigationService { get; set; }

        #endregion

        [Parameter]
        public bool DisableNavigation { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentBreadcrumbItem>(0);
            // The conditional operator evaluates only one branch, so the service is never called
            // while navigation is disabled.
            __builder.AddComponentParameter(1, "Href", DisableNavigation ? null : _eliteNavigationService.GetAreaOverview("DesignLibraries"));
            __builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(__builder2 =>
            {
                __builder2.AddMarkupContent(3, "\r\n    Design Libraries Overview\r\n");
            }));
            __builder.CloseComponent();
        }
    }
}
