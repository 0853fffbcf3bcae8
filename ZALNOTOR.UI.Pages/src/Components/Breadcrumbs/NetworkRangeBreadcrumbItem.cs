/*
 * Renders the "Network Ranges" breadcrumb entry, whose link is the overview address of area
 * "Networks". With DisableNavigation set, it shows without a link.
 */
using ZALNOTOR.UI.Components;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ZALNOTOR.UI.Pages.Components.Breadcrumbs;

/// <summary>
/// This represents a breadcrumb item that represents the network range.
/// </summary>
public class NetworkRangeBreadcrumbItem : ComponentBase, IECMBreadcrumbItem
{

    [Parameter]
    public bool DisableNavigation { get; set; }

    [Inject]
    IEliteNavigationService? _eliteNavigationService { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentBreadcrumbItem>(0);
        // The area key "Networks" and the label "Network Ranges" are separate strings, so changing
        // the visible text leaves the address unchanged.
        __builder.AddComponentParameter(1, "Href", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(DisableNavigation ? null : _eliteNavigationService.GetAreaOverview("Networks")!));
        __builder.AddAttribute(2, "ChildContent", (RenderFragment)(__builder2 =>
        {
            __builder2.AddMarkupContent(3, "\r\n    Network Ranges\r\n");
        }));
        __builder.CloseComponent();
    }

}
