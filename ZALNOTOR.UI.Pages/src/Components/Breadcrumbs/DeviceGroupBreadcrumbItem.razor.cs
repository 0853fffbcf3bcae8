/*
 * Renders the Fluent UI breadcrumb entry labelled Device Groups Overview, linking to the overview
 * of the Groups area as returned by the injected navigation service. DisableNavigation suppresses
 * both the service call and the link.
 */
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ZALNOTOR.UI.Pages.Components.Breadcrumbs
{
    /// <summary>
    /// Breadcrumb for Device Groups Area
    /// </summary>
    public class DeviceGroupBreadcrumbItem : ComponentBase, IECMBreadcrumbItem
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
            // The area key here is Groups, whereas the design collection entries use
            // DesignLibraries; the same service methods serve both areas.
            __builder.AddComponentParameter(1, "Href", DisableNavigation ? null : _eliteNavigationService.GetAreaOverview("Groups"));
            __builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(__builder2 =>
            {
                __builder2.AddMarkupContent(3, "\r\n    Device Groups Overview\r\n");
            }));
            __builder.CloseComponent();
        }
    }
}
