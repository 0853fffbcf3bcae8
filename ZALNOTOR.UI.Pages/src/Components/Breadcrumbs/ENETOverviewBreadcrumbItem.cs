/*
 * Renders the "ENETs Overview" breadcrumb entry. Its Href is the navigation service's overview
 * address for area "ENETs", or null when DisableNavigation is true.
 */
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ZALNOTOR.UI.Pages.Components.Breadcrumbs;

/// <summary>
/// This represents a breadcrumb item that represents the overview of ENET devices.
/// </summary>
public class ENETOverviewBreadcrumbItem : ComponentBase
{

    [Parameter]
    public bool DisableNavigation { get; set; }

    [Inject]
    IEliteNavigationService _eliteNavigationService { get; set; }

    /// <summary>
    /// Each render opens a FluentBreadcrumbItem, sets Href, supplies the fixed label as child
    /// content, then closes the component. All parameters must be added before CloseComponent.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentBreadcrumbItem>(0);
        __builder.AddComponentParameter(1, "Href", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(DisableNavigation ? null : _eliteNavigationService.GetAreaOverview("ENETs")!));
        __builder.AddAttribute(2, "ChildContent", (RenderFragment)(__builder2 =>
        {
            __builder2.AddMarkupContent(3, "\r\n    ENETs Overview\r\n");
        }));
        __builder.CloseComponent();
    }
}
