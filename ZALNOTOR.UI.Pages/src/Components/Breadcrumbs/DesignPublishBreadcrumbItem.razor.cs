/*
 * Renders a Fluent UI breadcrumb entry labelled Publish that links to the publish view for a
 * design collection and a set of devices. Unless DisableNavigation is set, both
 * DesignCollectionUUID and DeviceUUIDs go to the navigation service's GetDesignPublish on each
 * render.
 */
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;

namespace ZALNOTOR.UI.Pages.Components.Breadcrumbs
{
    public class DesignPublishBreadcrumbItem: ComponentBase, IECMBreadcrumbItem
    {
        #region Injection

        [Inject]
        private IEliteNavigationService _eliteNavigationService { get; set; }

        #endregion

        [Parameter]
        public bool DisableNavigation { get; set; }

        /// <summary>
        /// Has no default, so it stays null unless the parent supplies it, and it is passed on as
        /// is.
        /// </summary>
        [Parameter]
        public string[] DeviceUUIDs { get; set; }

        [Parameter]
        public String DesignCollectionUUID { get; set; } = string.Empty;

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentBreadcrumbItem>(0);
            __builder.AddComponentParameter(1, "Href", DisableNavigation ? null : _eliteNavigationService.GetDesignPublish(DesignCollectionUUID, DeviceUUIDs));
            __builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(__builder2 =>
            {
                __builder2.AddMarkupContent(3, "\r\n    Publish\r\n");
            }));
            __builder.CloseComponent();
        }

    }
}
