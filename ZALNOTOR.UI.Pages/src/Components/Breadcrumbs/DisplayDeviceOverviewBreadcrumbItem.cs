/*
 * Renders the "Overview" breadcrumb entry for the displays area, linking to the address the
 * navigation service returns for the "Displays" overview. DisableNavigation turns the link off.
 */
using ZALNOTOR.UI.Components;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ZALNOTOR.UI.Pages.Components.Breadcrumbs;

/// <summary>
/// This represents a breadcrumb item that represents the device overview.
/// </summary>
public class DisplayDeviceOverviewBreadcrumbItem : ComponentBase, IECMBreadcrumbItem
{

    [Parameter]
    public bool DisableNavigation { get; set; }

    [Inject]
    IEliteNavigationService _eliteNavigationService { get; set; }

    /// <summary>
    /// The sequence numbers 0 to 3 are fixed positions that let Blazor diff one render against the
    /// next, so each must stay constant for its frame.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentBreadcrumbItem>(0);
        // Only the area name is sent, so this link does not depend on any particular device.
        __builder.AddComponentParameter(1, "Href", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(DisableNavigation ? null : _eliteNavigationService.GetAreaOverview("Displays")!));
        __builder.AddAttribute(2, "ChildContent", (RenderFragment)(__builder2 =>
        {
            __builder2.AddMarkupContent(3, "\r\n    Overview\r\n");
        }));
        __builder.CloseComponent();
    }
}
