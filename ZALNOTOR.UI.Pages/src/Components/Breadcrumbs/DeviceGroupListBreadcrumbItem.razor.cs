/*
 * Renders the Fluent UI breadcrumb entry labelled Device Groups List, linking to the list view of
 * the Groups area with a URL from the injected navigation service. The service is consulted only
 * when DisableNavigation is false.
 */
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Collections.Generic;


namespace ZALNOTOR.UI.Pages.Components.Breadcrumbs
{
    /// <summary>
    /// Breadcrumb for Device Group Area
    /// </summary>
    public class DeviceGroupListBreadcrumbItem : ComponentBase, IECMBreadcrumbItem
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
            __builder.AddComponentParameter(1, "Href", DisableNavigation ? null : _eliteNavigationService.GetAreaList("Groups"));
            __builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(__builder2 =>
            {
                // The label keeps its surrounding line breaks and indentation, which the browser
                // collapses into ordinary whitespace.
                __builder2.AddMarkupContent(3, "\r\n    Device Groups List\r\n");
            }));
            __builder.CloseComponent();
        }
    }
}
