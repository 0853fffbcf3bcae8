/*
 * Renders the "Edit Media" breadcrumb entry for a floor message. It links to the edit address that
 * GetControlFloorMessageEditCEPaint builds from DesignControlEncodedKey, and DisableNavigation
 * removes the link.
 */
using ZALNOTOR.UI.Components;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ZALNOTOR.UI.Pages.Components.Breadcrumbs;

/// <summary>
/// This represents a breadcrumb item that represents the edit floor slide page.
/// </summary>
public class FloorSlideEditBreadcrumbItem : ComponentBase, IECMBreadcrumbItem
{

    [Parameter]
    public bool DisableNavigation { get; set; }

    [Parameter]
    public string DesignControlEncodedKey { get; set; } = string.Empty;

    [Inject]
    IEliteNavigationService _eliteNavigationService { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentBreadcrumbItem>(0);
        // The address comes from a dedicated service method rather than GetAreaDetails. The key is
        // passed unchanged, and the ! applies no run-time null check to the result.
        __builder.AddComponentParameter(1, "Href", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(DisableNavigation ? null : _eliteNavigationService.GetControlFloorMessageEditCEPaint(DesignControlEncodedKey)!));
        __builder.AddAttribute(2, "ChildContent", (RenderFragment)(__builder2 =>
        {
            // SlideEditBreadcrumbItem shows the same label, so these two entries differ only in
            // the address they link to.
            __builder2.AddMarkupContent(3, "\r\n    Edit Media\r\n");
        }));
        __builder.CloseComponent();
    }
}
