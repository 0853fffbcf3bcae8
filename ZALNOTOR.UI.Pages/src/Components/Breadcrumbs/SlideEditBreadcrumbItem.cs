/*
 * Renders the "Edit Media" breadcrumb entry for a schedule message. It links to the edit address
 * that GetControlScheduleMessageEditCEPaint builds from DesignControlEncodedKey, unless
 * DisableNavigation is set.
 */
using ZALNOTOR.UI.Components;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ZALNOTOR.UI.Pages.Components.Breadcrumbs;

/// <summary>
/// This represents a breadcrumb item that represents the edit slide page.
/// </summary>
public class SlideEditBreadcrumbItem : ComponentBase, IECMBreadcrumbItem
{

    [Parameter]
    public bool DisableNavigation { get; set; }

    /// <summary>
    /// Forwarded as-is to the edit-address method. It defaults to an empty string, and nothing
    /// checks it.
    /// </summary>
    [Parameter]
    public string DesignControlEncodedKey { get; set; } = string.Empty;

    [Inject]
    IEliteNavigationService? _eliteNavigationService { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentBreadcrumbItem>(0);
        // When DisableNavigation is true, the edit-address method is never called and Href is
        // null.
        __builder.AddComponentParameter(1, "Href", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(DisableNavigation ? null : _eliteNavigationService.GetControlScheduleMessageEditCEPaint(DesignControlEncodedKey)!));
        __builder.AddAttribute(2, "ChildContent", (RenderFragment)(__builder2 =>
        {
            __builder2.AddMarkupContent(3, "\r\n    Edit Media\r\n");
        }));
        __builder.CloseComponent();
    }
}
