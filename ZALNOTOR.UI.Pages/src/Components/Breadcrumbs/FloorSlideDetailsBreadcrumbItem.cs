/*
 * Renders the "Floor Message Details" breadcrumb entry. It links to the "FloorSlides" details view
 * for the item named by DesignControlEncodedKey, and DisableNavigation leaves it without a link.
 */
using ZALNOTOR.UI.Components;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ZALNOTOR.UI.Pages.Components.Breadcrumbs;

/// <summary>
/// This represents a breadcrumb item that represents the details of a floor slide.
/// </summary>
public class FloorSlideDetailsBreadcrumbItem : ComponentBase, IECMBreadcrumbItem
{

    [Parameter]
    public bool DisableNavigation { get; set; }

    /// <summary>
    /// Handed as-is to GetAreaDetails as the item identifier. The empty-string default is passed on
    /// if a parent never sets it.
    /// </summary>
    [Parameter]
    public string DesignControlEncodedKey { get; set; } = string.Empty;

    [Inject]
    IEliteNavigationService _eliteNavigationService { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentBreadcrumbItem>(0);
        // The area and the label are fixed here, so two instances differ only in the key they link
        // to.
        __builder.AddComponentParameter(1, "Href", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(DisableNavigation ? null : _eliteNavigationService.GetAreaDetails("FloorSlides", DesignControlEncodedKey)!));
        __builder.AddAttribute(2, "ChildContent", (RenderFragment)(__builder2 =>
        {
            __builder2.AddMarkupContent(3, "\r\n    Floor Message Details\r\n");
        }));
        __builder.CloseComponent();
    }
}
