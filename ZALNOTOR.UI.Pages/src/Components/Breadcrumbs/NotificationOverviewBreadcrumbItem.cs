/*
 * Renders the "Notifications Overview" breadcrumb entry, linking to the overview address of area
 * "Notifications". When DisableNavigation is true it has no link.
 */
using ZALNOTOR.UI.Components;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ZALNOTOR.UI.Pages.Components.Breadcrumbs;

/// <summary>
/// This represents a breadcrumb item that represents the notification overview.
/// </summary>
public class NotificationOverviewBreadcrumbItem : ComponentBase
{

    [Parameter]
    public bool DisableNavigation { get; set; }

    [Inject]
    IEliteNavigationService? _eliteNavigationService { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentBreadcrumbItem>(0);
        // The conditional is evaluated before the service call, so a disabled entry never touches
        // the navigation service.
        __builder.AddComponentParameter(1, "Href", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(DisableNavigation ? null : _eliteNavigationService.GetAreaOverview("Notifications")!));
        __builder.AddAttribute(2, "ChildContent", (RenderFragment)(__builder2 =>
        {
            __builder2.AddMarkupContent(3, "\r\n    Notifications Overview\r\n");
        }));
        __builder.CloseComponent();
    }
}
