/*
 * Renders a Fluent UI breadcrumb entry labelled "Users List" whose Href is the "Users" area list
 * URL from the injected navigation service. It has no DisableNavigation parameter, so the link is
 * set on every render.
 */
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.FluentUI.AspNetCore.Components;

namespace ZALNOTOR.UI.Pages.Components.Breadcrumbs;

public class UserListBreadcrumbItem : ComponentBase
{
    [Inject]
    private IEliteNavigationService _eliteNavigationService { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FluentBreadcrumbItem>(0);
        // GetAreaList is called on each render, so the injected service must be available whenever
        // the item is shown.
        builder.AddAttribute(1, nameof(FluentBreadcrumbItem.Href), _eliteNavigationService.GetAreaList("Users"));
        builder.AddAttribute(2, nameof(FluentBreadcrumbItem.ChildContent), (RenderFragment)(content => content.AddContent(3, "Users List")));
        builder.CloseComponent();
    }
}
