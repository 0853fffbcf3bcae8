/*
 * Renders a Fluent UI breadcrumb entry labelled "User Details". It sets no Href and has no
 * DisableNavigation parameter, so the entry is never given a link.
 */
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.FluentUI.AspNetCore.Components;

namespace ZALNOTOR.UI.Pages.Components.Breadcrumbs;

public class UserDetailBreadcrumbItem : ComponentBase
{
    [Inject]
    private IEliteNavigationService _eliteNavigationService { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FluentBreadcrumbItem>(0);
        // The label fragment takes sequence 2 here because the Href attribute frame used by the
        // sibling items is absent.
        builder.AddAttribute(1, nameof(FluentBreadcrumbItem.ChildContent), (RenderFragment)(content => content.AddContent(2, "User Details")));
        builder.CloseComponent();
    }
}
