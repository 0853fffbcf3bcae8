/*
 * Renders one breadcrumb entry labelled "Device Log Details". Its link points at the details view
 * for the device log named by DeviceLogUUID, and the injected navigation service resolves that
 * address. Setting DisableNavigation drops the link.
 */
using ZALNOTOR.UI.Components;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ZALNOTOR.UI.Pages.Components.Breadcrumbs;

/// <summary>
/// This represents a breadcrumb item that represents the device log details.
/// </summary>
public class DeviceLogDetailBreadcrumbItem : ComponentBase , IECMBreadcrumbItem
{

    /// <summary>
    /// When true, the conditional below yields a null Href and the navigation service is never
    /// called, so the entry renders with no link target.
    /// </summary>
    [Parameter]
    public bool DisableNavigation { get; set; }

    [Parameter]
    public string DeviceLogUUID { get; set; } = string.Empty;

    [Inject]
    IEliteNavigationService _eliteNavigationService { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentBreadcrumbItem>(0);
        // DeviceLogUUID reaches GetAreaDetails exactly as set, with no check for empty. The
        // trailing ! only silences the nullable warning and does nothing at run time.
        __builder.AddComponentParameter(1, "Href", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(DisableNavigation ? null : _eliteNavigationService.GetAreaDetails("DeviceLogs", DeviceLogUUID)!));
        __builder.AddAttribute(2, "ChildContent", (RenderFragment)(__builder2 =>
        {
            __builder2.AddMarkupContent(3, "\r\n    Device Log Details\r\n");
        }));
        __builder.CloseComponent();
    }
}
