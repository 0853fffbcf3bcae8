/*
 * Renders the "Home" breadcrumb entry with a small neutral house icon, linking to the address from
 * GetUriHome. It takes no parameters and always carries a link.
 */
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.FluentUI.AspNetCore.Components;
using Icons = Microsoft.FluentUI.AspNetCore.Components.Icons;

namespace ZALNOTOR.UI.Pages.Components.Breadcrumbs;

/// <summary>
/// This represents a breadcrumb item that represents the home page icon.
/// </summary>
public class HomeBreadcrumbItem : ComponentBase
{

    [Inject]
    IEliteNavigationService? _eliteNavigationService { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<FluentBreadcrumbItem>(0);
        // GetUriHome runs on every render with no disable switch. If the injected service were
        // null, this line would throw.
        __builder.AddComponentParameter(1, "Href", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(_eliteNavigationService.GetUriHome()));
        __builder.AddAttribute(2, "ChildContent", (RenderFragment)(__builder2 =>
        {
            __builder2.AddMarkupContent(3, "\r\n    Home\r\n    ");
            // The icon is added as child content after the text. Its "start" slot places it at the
            // item's start, ahead of the label.
            __builder2.OpenComponent<FluentIcon<Icons.Regular.Size16.Home>>(4);
            __builder2.AddComponentParameter(5, "Value", new Icons.Regular.Size16.Home());
            __builder2.AddComponentParameter(6, "Color", (Color?)Color.Neutral);
            __builder2.AddComponentParameter(7, "Slot", "start");
            __builder2.CloseComponent();
        }));
        __builder.CloseComponent();
    }

}
