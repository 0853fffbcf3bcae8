/*
 * Renders the "Notifications List" breadcrumb entry, linking to the list address of area
 * "Notifications" unless DisableNavigation is set. The class derives only from ComponentBase.
 */
using ZALNOTOR.UI.Components;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ZALNOTOR.UI.Pages.Components.Breadcrumbs;

/// <summary>
/// This represents a breadcrumb item that represents the notification list.
/// </summary>
public class NotificationListBreadcrumbItem : ComponentBase
{

    [Parameter]
    public bool DisableNavigation { get; set; }

    [Inject]
    IEliteNavigationService? _eliteNavigationService { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentBreadcrumbItem>(0);
        // With DisableNavigation false, GetAreaList("Notifications") runs on each render, and its
        // result goes to Href unchanged.
        __builder.AddComponentParameter(1, "Href", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(DisableNavigation ? null : _eliteNavigationService.GetAreaList("Notifications")!));
        __builder.AddAttribute(2, "ChildContent", (RenderFragment)(__builder2 =>
        {
            __builder2.AddMarkupContent(3, "\r\n    Notifications List\r\n");
        }));
        __builder.CloseComponent();
    }

}
