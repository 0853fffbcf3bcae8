/*
 * Renders a Fluent UI breadcrumb entry labelled "Subscription List" whose Href is the "EPlusSubs"
 * area list URL from the injected navigation service. Unlike the details item, it takes no
 * identifier and does not implement the breadcrumb interface.
 */
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.FluentUI.AspNetCore.Components;

namespace ZALNOTOR.UI.Pages.Components.Breadcrumbs;

public class SubscriptionListBreadcrumbItem : ComponentBase
{
    [Inject]
    private IEliteNavigationService _eliteNavigationService { get; set; } = default!;

    [Parameter]
    public bool DisableNavigation { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FluentBreadcrumbItem>(0);
        // DisableNavigation short-circuits to a null Href, skipping the GetAreaList call entirely.
        builder.AddAttribute(1, nameof(FluentBreadcrumbItem.Href), DisableNavigation ? null : _eliteNavigationService.GetAreaList("EPlusSubs"));
        builder.AddAttribute(2, nameof(FluentBreadcrumbItem.ChildContent), (RenderFragment)(content => content.AddContent(3, "Subscription List")));
        builder.CloseComponent();
    }
}
