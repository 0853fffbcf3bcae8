/*
 * Renders a Fluent UI breadcrumb entry labelled Details that links to the details view of one
 * design collection in the DesignLibraries area. The collection key comes from
 * DesignCollectionUUID and the URL from the injected navigation service. Setting DisableNavigation
 * passes a null Href instead.
 */
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;

namespace ZALNOTOR.UI.Pages.Components.Breadcrumbs
{
    public class DesignCollectionDetailsBreadcrumbItem : ComponentBase, IECMBreadcrumbItem
    {
        #region Injection

        [Inject]
        private IEliteNavigationService _eliteNavigationService { get; set; }

        #endregion

        [Parameter]
        public bool DisableNavigation { get; set; }

        /// <summary>
        /// Defaults to an empty string rather than null, so an unset parameter still hands a string
        /// to GetAreaDetails.
        /// </summary>
        [Parameter]
        public String DesignCollectionUUID { get; set; } = string.Empty;

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentBreadcrumbItem>(0);
            __builder.AddComponentParameter(1, "Href", DisableNavigation ? null : _eliteNavigationService.GetAreaDetails("DesignLibraries", DesignCollectionUUID));
            __builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(__builder2 =>
            {
                __builder2.AddMarkupContent(3, "\r\n    Details\r\n");
            }));
            __builder.CloseComponent();
        }
    }
}
