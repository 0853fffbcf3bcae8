/*
 * Renders a Fluent UI breadcrumb entry labelled List that links to the list view of the
 * DesignLibraries area, using a URL from the injected navigation service.
 */
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Collections.Generic;

namespace ZALNOTOR.UI.Pages.Components.Breadcrumbs
{
    public class DesignCollectionListBreadcrumbItem: ComponentBase, IECMBreadcrumbItem
    {
        #region Injection

        /// <summary>
        /// Set by dependency injection before the first render.
        /// </summary>
        [Inject]
        private IEliteNavigationService _eliteNavigationService { get; set; }

        #endregion

        /// <summary>
        /// When true, Href is null and GetAreaList is not called, so the entry shows its label
        /// without a link target.
        /// </summary>
        [Parameter]
        public bool DisableNavigation { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentBreadcrumbItem>(0);
            __builder.AddComponentParameter(1, "Href", DisableNavigation ? null : _eliteNavigationService.GetAreaList("DesignLibraries"));
            __builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(__builder2 =>
            {
                __builder2.AddMarkupContent(3, "\r\n    List\r\n");
            }));
            __builder.CloseComponent();
        }
    }
}
