/*
 * Renders a "Details" breadcrumb entry for one notification, linking to the "Notifications"
 * details address for notificationUUID. DisableNavigation leaves it unlinked.
 */
using ZALNOTOR.UI.Components;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ZALNOTOR.UI.Pages.Components.Breadcrumbs;

/// <summary>
/// This represents a breadcrumb item that represents the details of a notification.
/// </summary>
public class NotificationDetailsBreadcrumbItem : ComponentBase, IECMBreadcrumbItem
{

    [Parameter]
    public bool DisableNavigation { get; set; }

    /// <summary>
    /// Given to GetAreaDetails exactly as set. Its empty-string default is passed on when no value
    /// is supplied.
    /// </summary>
    [Parameter]
    public string notificationUUID { get; set; } = string.Empty;

    [Inject]
    IEliteNavigationService? _eliteNavigationService { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentBreadcrumbItem>(0);
        // The label "Details" is the same one ENETDetailsBreadcrumbItem shows, so only the area
        // and identifier tell the two links apart.
        __builder.AddComponentParameter(1, "Href", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(DisableNavigation ? null : _eliteNavigationService.GetAreaDetails("Notifications", notificationUUID)!));
        __builder.AddAttribute(2, "ChildContent", (RenderFragment)(__builder2 =>
        {
            __builder2.AddMarkupContent(3, "\r\n    Details\r\n");
        }));
        __builder.CloseComponent();
    }

}
