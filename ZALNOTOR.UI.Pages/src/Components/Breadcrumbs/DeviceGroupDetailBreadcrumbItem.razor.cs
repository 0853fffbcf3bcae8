/*
 * Renders the Fluent UI breadcrumb entry labelled Device Groups Details, linking to the details
 * view of the device group named by DeviceGroupUUID in the Groups area. It has no
 * DisableNavigation parameter and does not implement IECMBreadcrumbItem, so it always calls the
 * navigation service and always sets an Href.
 */
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;


namespace ZALNOTOR.UI.Pages.Components.Breadcrumbs
{
    /// <summary>
    /// Breadcrumb for Device group Area
    /// </summary>
    public class DeviceGroupDetailBreadcrumbItem : ComponentBase
    {
        #region Injection

        [Inject]
        private IEliteNavigationService _eliteNavigationService { get; set; }

        #endregion

        /// <summary>
        /// Identifier of the device group whose details are linked
        /// </summary>
        [Parameter]
        public string DeviceGroupUUID { get; set; }
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentBreadcrumbItem>(0);
            // DeviceGroupUUID has no default and is passed unchecked, so a missing parameter
            // reaches GetAreaDetails as null.
            __builder.AddComponentParameter(1, "Href", _eliteNavigationService.GetAreaDetails("Groups",DeviceGroupUUID));
            __builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(__builder2 =>
            {
                __builder2.AddMarkupContent(3, "\r\n    Device Groups Details\r\n");
            }));
            __builder.CloseComponent();
        }
    }
}
