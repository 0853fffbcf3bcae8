/*
 * Renders a Fluent UI breadcrumb entry labelled "Details" that links to one subscription's details
 * page in the "EPlusSubs" area. The injected navigation service builds the URL from the
 * SubscriptionUUID parameter. This is the one component here that implements the breadcrumb
 * interface, so its DisableNavigation can also be set through it.
 */
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.FluentUI.AspNetCore.Components;

namespace ZALNOTOR.UI.Pages.Components.Breadcrumbs;

public class SubscriptionDetailsBreadcrumbItem : ComponentBase, IECMBreadcrumbItem
{
    [Inject]
    private IEliteNavigationService _eliteNavigationService { get; set; } = default!;

    [Parameter]
    public bool DisableNavigation { get; set; }

    [Parameter]
    public string SubscriptionUUID { get; set; } = string.Empty;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FluentBreadcrumbItem>(0);
        // When DisableNavigation is true, Href is null and GetAreaDetails is never called, so an
        // empty SubscriptionUUID only reaches the service while navigation is enabled.
        builder.AddAttribute(1, nameof(FluentBreadcrumbItem.Href), DisableNavigation ? null : _eliteNavigationService.GetAreaDetails("EPlusSubs", SubscriptionUUID));
        builder.AddAttribute(2, nameof(FluentBreadcrumbItem.ChildContent), (RenderFragment)(content => content.AddContent(3, "Details")));
        builder.CloseComponent();
    }
}
