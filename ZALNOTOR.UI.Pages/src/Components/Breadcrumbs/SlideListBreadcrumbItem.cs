/*
 * Renders the "Message List" breadcrumb entry. Its link is the address that GetControlEditURL
 * builds from DesignControlEncodedKey, or nothing when DisableNavigation is true.
 */
using ZALNOTOR.UI.Components;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ZALNOTOR.UI.Pages.Components.Breadcrumbs;

/// <summary>
/// This represents a breadcrumb item that represents the slide list.
/// </summary>
public class SlideListBreadcrumbItem : ComponentBase , IECMBreadcrumbItem
{

    [Parameter]
    public bool DisableNavigation { get; set; }

    /// <summary>
    /// Unlike the other list entries, this one takes a key, which it hands unchanged to
    /// GetControlEditURL. It defaults to an empty string.
    /// </summary>
    [Parameter]
    public string DesignControlEncodedKey { get; set; } = string.Empty;

    [Inject]
    IEliteNavigationService _eliteNavigationService { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentBreadcrumbItem>(0);
        // The link comes from GetControlEditURL rather than GetAreaList, so it varies with the key
        // instead of being one list address per area.
        __builder.AddComponentParameter(1, "Href", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(DisableNavigation ? null : _eliteNavigationService.GetControlEditURL(DesignControlEncodedKey)!));
        __builder.AddAttribute(2, "ChildContent", (RenderFragment)(__builder2 =>
        {
            __builder2.AddMarkupContent(3, "\r\n    Message List\r\n");
        }));
        __builder.CloseComponent();
    }
}
