/*
 * Renders the "List" breadcrumb entry for the displays area, linking to the list address the
 * navigation service gives for "Displays". DisableNavigation removes the link.
 */
using ZALNOTOR.UI.Components;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ZALNOTOR.UI.Pages.Components.Breadcrumbs;

/// <summary>
/// This represents a breadcrumb item that represents the device list.
/// </summary>
public class DisplayDeviceListBreadcrumbItem : ComponentBase , IECMBreadcrumbItem
{

    [Parameter]
    public bool DisableNavigation { get; set; }

    [Inject]
    IEliteNavigationService _eliteNavigationService { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentBreadcrumbItem>(0);
        // With DisableNavigation true, the conditional yields null before GetAreaList runs, so no
        // address is looked up. Otherwise the address goes to Href unchanged, because TypeCheck
        // hands back its argument.
        __builder.AddComponentParameter(1, "Href", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(DisableNavigation ? null : _eliteNavigationService.GetAreaList("Displays")!));
        __builder.AddAttribute(2, "ChildContent", (RenderFragment)(__builder2 =>
        {
            __builder2.AddMarkupContent(3, "\r\n    List\r\n");
        }));
        __builder.CloseComponent();
    }
}
