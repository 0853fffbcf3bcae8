/*
 * Renders a breadcrumb entry labelled "Display Device" that links to one display's details view.
 * GetUUID builds the address from DeviceUUID. Unlike most entries here, this one has no parameter
 * to turn navigation off.
 */
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ZALNOTOR.UI.Pages.Components.Breadcrumbs;

/// <summary>
/// This represents a breadcrumb item that represents the details of a display device.
/// </summary>
public class DisplayDeviceDetailBreadcrumbItem : ComponentBase
{

    /// <summary>
    /// It has no default, so it stays null until a parent sets it. Null is the only value that
    /// yields an entry without a link.
    /// </summary>
    [Parameter]
    public string DeviceUUID { get; set; }

    [Inject]
    IEliteNavigationService _eliteNavigationService { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentBreadcrumbItem>(0);
        __builder.AddComponentParameter(1, "Href", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(GetUUID()));
        __builder.AddAttribute(2, "ChildContent", (RenderFragment)(__builder2 =>
        {
            __builder2.AddMarkupContent(3, "\r\n    Display Device\r\n");
        }));
        __builder.CloseComponent();
    }

    /// <summary>
    /// Returns the "Displays" details address for DeviceUUID. When DeviceUUID is null it returns
    /// null and skips the service; an empty string still reaches the service.
    /// </summary>
    private string? GetUUID() {
        return DeviceUUID is null ? null : _eliteNavigationService.GetAreaDetails("Displays", DeviceUUID);
    }
}
