/*
 * Renders the "Logs" breadcrumb entry, always linking to the overview address of area "Logs". No
 * parameter here can turn the link off.
 */
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ZALNOTOR.UI.Pages.Components.Breadcrumbs;

/// <summary>
/// This represents a breadcrumb item that represents the logs.
/// </summary>
public class LogsBreadcrumbItem : ComponentBase
{

    [Inject]
    IEliteNavigationService? _eliteNavigationService { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentBreadcrumbItem>(0);
        // The service is called on every render with no condition, so this entry depends on
        // injection having supplied it.
        __builder.AddComponentParameter(1, "Href", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(_eliteNavigationService.GetAreaOverview("Logs")!));
        __builder.AddAttribute(2, "ChildContent", (RenderFragment)(__builder2 =>
        {
            __builder2.AddMarkupContent(3, "\r\n    Logs\r\n");
        }));
        __builder.CloseComponent();
    }

}
