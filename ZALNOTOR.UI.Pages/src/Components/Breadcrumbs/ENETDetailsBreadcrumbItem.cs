/*
 * Renders a "Details" breadcrumb entry for one ENET device identified by ENETIP. The navigation
 * service resolves the link unless DisableNavigation is set.
 */
using ZALNOTOR.UI.Components;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ZALNOTOR.UI.Pages.Components.Breadcrumbs;

/// <summary>
/// This represents a breadcrumb item that represents the details of an ENET device.
/// </summary>
public class ENETDetailsBreadcrumbItem : ComponentBase,IECMBreadcrumbItem
{

    [Parameter]
    public bool DisableNavigation { get; set; }

    /// <summary>
    /// Passed unchecked as the identifier to GetAreaDetails for area "ENETs". Its empty-string
    /// default goes through if a parent never sets it.
    /// </summary>
    [Parameter]
    public string ENETIP { get; set; } = string.Empty;

    /// <summary>
    /// Filled by dependency injection and read only when DisableNavigation is false.
    /// </summary>
    [Inject]
    IEliteNavigationService? _eliteNavigationService { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentBreadcrumbItem>(0);
        // The area name and the identifier are the only inputs to the address; the label stays
        // fixed whatever ENETIP holds.
        __builder.AddComponentParameter(1, "Href", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(DisableNavigation ? null : _eliteNavigationService.GetAreaDetails("ENETs", ENETIP)!));
        __builder.AddAttribute(2, "ChildContent", (RenderFragment)(__builder2 =>
        {
            __builder2.AddMarkupContent(3, "\r\n    Details\r\n");
        }));
        __builder.CloseComponent();
    }

}
