/*
 * Blazor component that loads the subscription list and shows it as a small dashboard: two grid
 * widgets, one with the total number of subscriptions and one with the number not disabled, each
 * linking to the subscriptions area, followed by a "View all Subscriptions" link. The data fetcher
 * base class runs GetDataBackgroundAsync to fetch the list and exposes the result through
 * GetDataSnapshot and IsLoading. The global state and the subscription service are registered as
 * automatic refresh events for that fetch.
 */
using ZALNOTOR.UI.Components.Components.Misc;
using ZenroRo.Core.Tools.Collections;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using ZenroRo.Elite.TotalClient.Abstractions.SubscriptionsV2;
using ZenroRo.FluentUI.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.FluentUI.AspNetCore.Components;
using Color = Microsoft.FluentUI.AspNetCore.Components.Color;
using Icons = Microsoft.FluentUI.AspNetCore.Components.Icons;

namespace ZALNOTOR.UI.Components.Components.ElitePlus;

public class ElitePlusOverview : DataFetcherComponent<ValueList<SubscriptionDTOV2>>
{
    [Inject]
    ISubscriptionServiceV2 _subscriptionService { get; set; } = default!;

    [Inject]
    IEliteNavigationService NavigationService { get; set; } = default!;

    [Inject]
    private CEGlobalState CEGlobalState { get; set; } = default!;

    private readonly DesignCollectionDTOV2[] statsList = [];
    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();
    }

    /// <summary>
    /// Returns the service's whole list unfiltered; both widget figures are computed from it at
    /// render time.
    /// </summary>
    protected override async Task<ValueList<SubscriptionDTOV2>> GetDataBackgroundAsync(CancellationToken cancellationToken)
    {
        return await _subscriptionService.GetSubscriptionsAsync();
    }

    /// <summary>
    /// The refresh sources go into the options before the base call, so the base class receives the
    /// filled list.
    /// </summary>
    protected override Task<DataFetcherComponent<ValueList<SubscriptionDTOV2>>.DataFetcherOptions> SetDataFetcherOptionsAsync(DataFetcherOptions options)
    {
        options.AutomaticRefreshEvents =
        [
            CreateRefreshEvent(CEGlobalState),
            CreateRefreshEvent(_subscriptionService)
        ];

        return base.SetDataFetcherOptionsAsync(options);
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // The pattern match rejects a null snapshot, and the IsLoading check means the widgets are
        // replaced by the progress bar whenever a fetch is running, including later refreshes.
        if (GetDataSnapshot() is ValueList<SubscriptionDTOV2> _data && !IsLoading)
        {
            // Sequence numbers are fixed literals per source position so Blazor's diffing can
            // match elements across renders; a new element needs its own unique number rather than
            // renumbering the others.
            __builder.AddMarkupContent(0, "<br>\r\n    ");
            __builder.OpenComponent<FluentGrid>(1);
            __builder.AddAttribute(2, "ChildContent", (RenderFragment)(gridBuilder =>
            {
                gridBuilder.OpenComponent<FluentGridItem>(3);
                // On the 12-column grid each widget fills the full width on extra-small screens
                // and a third of the row from medium width up.
                gridBuilder.AddComponentParameter(4, "md", (int?)4);
                gridBuilder.AddComponentParameter(5, "xs", (int?)12);
                gridBuilder.AddAttribute(6, "ChildContent", (RenderFragment)(itemBuilder =>
                {
                    itemBuilder.OpenComponent<OverviewWidget>(7);
                    itemBuilder.AddComponentParameter(8, "OverviewWidgetColor", Color.Accent);
                    // "N0" adds group separators and no decimals, so 1234 becomes "1,234" under an
                    // English culture; the separator follows the current culture.
                    itemBuilder.AddComponentParameter(9, "OverviewWidgetStatistic", _data.Count.ToString("N0"));
                    itemBuilder.AddComponentParameter(10, "OverviewWidgetDescription", "Total Subscriptions");
                    itemBuilder.AddComponentParameter(11, "OverviewWidgetIcon", (Icon)new Icons.Regular.Size24.Money());
                    itemBuilder.AddComponentParameter(12, "OverviewWidgetDestination", NavigationService.GetAreaList(AreaCollection.EPlusSubs.ToString()));
                    itemBuilder.AddComponentParameter(13, "OverviewWidgetWidth", "175px");
                    itemBuilder.CloseComponent();
                }));
                gridBuilder.CloseComponent();
                gridBuilder.AddMarkupContent(14, "\r\n        ");
                gridBuilder.OpenComponent<FluentGridItem>(15);
                gridBuilder.AddComponentParameter(16, "md", (int?)4);
                gridBuilder.AddComponentParameter(17, "xs", (int?)12);
                gridBuilder.AddAttribute(18, "ChildContent", (RenderFragment)(itemBuilder =>
                {
                    itemBuilder.OpenComponent<OverviewWidget>(19);
                    itemBuilder.AddComponentParameter(20, "OverviewWidgetColor", Color.Accent);
                    // Counts entries whose SubscriptionIsDisabled equals false, so with 5
                    // subscriptions of which 2 are disabled the widget shows "3".
                    itemBuilder.AddComponentParameter(21, "OverviewWidgetStatistic", _data.Where(n => n.SubscriptionIsDisabled == false).Count().ToString("N0"));
                    itemBuilder.AddComponentParameter(22, "OverviewWidgetDescription", "Active Subscriptions");
                    itemBuilder.AddComponentParameter(23, "OverviewWidgetIcon", (Icon)new Icons.Regular.Size24.BoxArrowUp());
                    // The destination carries the "filteractive" filter set to true, so this
                    // widget opens the subscriptions list already filtered.
                    itemBuilder.AddComponentParameter(24, "OverviewWidgetDestination", NavigationService.GetAreaListFilter(AreaCollection.EPlusSubs.ToString(), "filteractive", true));
                    itemBuilder.AddComponentParameter(25, "OverviewWidgetWidth", "175px");
                    itemBuilder.CloseComponent();
                }));
                gridBuilder.CloseComponent();
            }));
            __builder.CloseComponent();
        }
        else
        {
            // Stands in for the grid while data is missing or loading.
            __builder.OpenComponent<FluentProgress>(26);
            __builder.CloseComponent();
        }
        // Everything from here is outside the if/else, so the link to the full list renders in
        // both the loaded and loading states.
        __builder.AddMarkupContent(27, "<br>\r\n");
        __builder.OpenComponent<FluentAnchor>(28);
        __builder.AddComponentParameter(29, "Appearance", (Appearance?)Appearance.Accent);
        __builder.AddComponentParameter(30, "Href", NavigationService.GetAreaList(AreaCollection.EPlusSubs.ToString()));
        // The start icon is recoloured with Color.Fill.
        __builder.AddComponentParameter(31, "IconStart", ((Icon)new Icons.Regular.Size16.ArrowCircleRight()).WithColor(Color.Fill));
        __builder.AddAttribute(32, "ChildContent", (RenderFragment)(anchorBuilder =>
        {
            anchorBuilder.AddContent(33, "View all Subscriptions");
        }));
        __builder.CloseComponent();
    }
}
