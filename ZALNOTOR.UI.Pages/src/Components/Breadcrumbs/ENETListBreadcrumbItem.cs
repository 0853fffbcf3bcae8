/*
 * Renders the "ENETs List" breadcrumb entry, linking to the list address returned for area
 * "ENETs", or to nothing when DisableNavigation is true. The class derives only from
 * ComponentBase.
 */
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ZALNOTOR.UI.Pages.Components.Breadcrumbs;

/// <summary>
/// This represents a breadcrumb item that represents the list of ENET devices.
/// </summary>
public class ENETListBreadcrumbItem : ComponentBase
{

    [Parameter]
    public bool DisableNavigation { get; set; }

    [Inject]
    IEliteNavigationService _eliteNavigationService { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentBreadcrumbItem>(0);
        // The address is computed inside BuildRenderTree, so GetAreaList("ENETs") runs again on
        // every render while navigation is enabled.
        __builder.AddComponentParameter(1, "Href", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(DisableNavigation ? null : _eliteNavigationService.GetAreaList("ENETs")!));
        __builder.AddAttribute(2, "ChildContent", (RenderFragment)(__builder2 =>
        {
            __builder2.AddMarkupContent(3, "\r\n    ENETs List\r\n");
        }));
        __builder.CloseComponent();
    }

}
