/*
 * Renders a Fluent UI breadcrumb entry labelled Edit that points at the edit view of the design
 * collection named by DesignCollectionUUID in the DesignLibraries area. The injected navigation
 * service builds the target URL on each render, but only when DisableNavigation is false.
 */
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;

namespace ZALNOTOR.UI.Pages.Components.Breadcrumbs
{
    public class DesignCollectionEditBreadcrumbItem: ComponentBase, IECMBreadcrumbItem
    {
        #region Injection

        [Inject]
        private IEliteNavigationService _eliteNavigationService { get; set; }

        #endregion

        [Parameter]
        public bool DisableNavigation { get; set; }

        [Parameter]
        public String DesignCollectionUUID { get; set; } = string.Empty;

        /// <summary>
        /// Sequence numbers 0 to 3 are fixed constants, so the renderer can match elements across
        /// successive renders by position.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentBreadcrumbItem>(0);
            __builder.AddComponentParameter(1, "Href", DisableNavigation ? null : _eliteNavigationService.GetAreaEdit("DesignLibraries", DesignCollectionUUID));
            __builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(__builder2 =>
            {
                __builder2.AddMarkupContent(3, "\r\n    Edit\r\n");
            }));
            __builder.CloseComponent();
        }
    }
}
