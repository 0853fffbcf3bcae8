/*
 * Renders the "Network Range Details" breadcrumb entry. Unless DisableNavigation is set, it links
 * to the "Networks" details address for the identifier held in DeviceUUID.
 */
using ZALNOTOR.UI.Components;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ZALNOTOR.UI.Pages.Components.Breadcrumbs;

/// <summary>
/// This represents a breadcrumb item that represents the Details of the network range.
/// </summary>
public class NetworkRangeDetailsBreadcrumbItem : ComponentBase, IECMBreadcrumbItem
{

    [Parameter]
    public bool DisableNavigation { get; set; }

    /// <summary>
    /// Sent unchecked as the identifier to GetAreaDetails for area "Networks". It defaults to an
    /// empty string.
    /// </summary>
    [Parameter]
    public string DeviceUUID { get; set; } = string.Empty;

    [Inject]
    IEliteNavigationService? _eliteNavigationService { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder  __builder)
    {
        __builder.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentBreadcrumbItem>(0);
        // This entry uses the same area string as NetworkRangeBreadcrumbItem and
        // NetworkRangeListBreadcrumbItem, so the overview, list and details links all resolve
        // under "Networks".
        __builder.AddComponentParameter(1, "Href", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(DisableNavigation ? null : _eliteNavigationService.GetAreaDetails("Networks", DeviceUUID)!));
        __builder.AddAttribute(2, "ChildContent", (RenderFragment)(__builder2 =>
        {
            __builder2.AddMarkupContent(3, "\r\n    Network Range Details\r\n");
        }));
        __builder.CloseComponent();
    }

}
