/*
 * Renders the "Schedule Message Details" breadcrumb entry. It links to the address that
 * GetControlScheduleMessageDetail builds from DesignControlEncodedKey, and DisableNavigation
 * removes the link.
 */
using ZALNOTOR.UI.Components;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ZALNOTOR.UI.Pages.Components.Breadcrumbs;

/// <summary>
/// This represents a breadcrumb item that represents the details of a slide.
/// </summary>
public class SlideDetailsBreadcrumbItem : ComponentBase, IECMBreadcrumbItem
{

    [Parameter]
    public bool DisableNavigation { get; set; }

    /// <summary>
    /// Passed unchanged to GetControlScheduleMessageDetail. Its empty-string default goes through
    /// if a parent never sets it.
    /// </summary>
    [Parameter]
    public string DesignControlEncodedKey { get; set; } = string.Empty;

    [Inject]
    IEliteNavigationService? _eliteNavigationService { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentBreadcrumbItem>(0);
        // This address comes from a control-specific service method rather than an area lookup,
        // and the ! adds no run-time null check.
        __builder.AddComponentParameter(1, "Href", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(DisableNavigation ? null : _eliteNavigationService.GetControlScheduleMessageDetail(DesignControlEncodedKey)!));
        __builder.AddAttribute(2, "ChildContent", (RenderFragment)(__builder2 =>
        {
            __builder2.AddMarkupContent(3, "\r\n    Schedule Message Details\r\n");
        }));
        __builder.CloseComponent();
    }

}
