/*
 * Renders a Fluent UI breadcrumb entry labelled "Subscription Overview" linking to the "EPlusSubs"
 * area overview URL built by the injected navigation service. A true DisableNavigation parameter
 * yields a null Href instead.
 */
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.FluentUI.AspNetCore.Components;

namespace ZALNOTOR.UI.Pages.Components.Breadcrumbs;

public class SubscriptionOverviewBreadcrumbItem : ComponentBase
{
    [Inject]
    private IEliteNavigationService _eliteNavigationService { get; set; } = default!;

    [Parameter]
    public bool DisableNavigation { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are literal constants so Blazor's diffing can match each frame to the
        // same position on every render.
        builder.OpenComponent<FluentBreadcrumbItem>(0);
        builder.AddAttribute(1, nameof(FluentBreadcrumbItem.Href), DisableNavigation ? null : _eliteNavigationService.GetAreaOverview("EPlusSubs"));
        builder.AddAttribute(2, nameof(FluentBreadcrumbItem.ChildContent), (RenderFragment)(content => content.AddContent(3, "Subscription Overview")));
        builder.CloseComponent();
    }
}
