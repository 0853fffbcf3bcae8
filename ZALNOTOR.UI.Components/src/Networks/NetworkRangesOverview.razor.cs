/*
 * Shows a small network-range dashboard with a header, three count widgets and a link to the
 * ranges list. NetworkRangesOverview gets its data through DataFetcherComponent: it supplies the
 * list in GetDataBackgroundAsync and reads the latest result with GetDataSnapshot on each render.
 * Until a snapshot exists it shows a progress bar, and the link at the bottom is rendered in both
 * cases. NetworkRangeModel marks each property with ColumnOrdering, giving a column header and
 * position.
 */
using ZALNOTOR.UI.Components.Components.Misc;
using ZenroRo.Core.Tools.Collections;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using ZenroRo.Elite.TotalClient.Abstractions.Networks;
using ZenroRo.FluentUI.Common;
using ZenroRo.FluentUI.Common.DataGrid.ColumnLayouts;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.FluentUI.AspNetCore.Components;
using Microsoft.FluentUI.AspNetCore.Components.Icons.Regular;

namespace ZALNOTOR.UI.Components.Components.Networks;

public class NetworkRangeModel
{
    [ColumnOrdering("UUID", 1, false, false, false)]
    public string NetworkRangeUUID { get; init; } = default!;

    [ColumnOrdering("Name", 2, true)]
    public string NetworkRangeName { get; init; } = default!;

    [ColumnOrdering("Code", 3)]
    public string NetworkRangeCode { get; init; } = default!;

    [ColumnOrdering("Notes", 4)]
    public string NetworkRangeNotes { get; init; } = default!;

    [ColumnOrdering("Start IP", 5)]
    public string IPAddressStartScan { get; init; } = default!;

    [ColumnOrdering("End IP", 6)]
    public string IPAddressEndScan { get; init; } = default!;

    [ColumnOrdering("Use Local Network", 7)]
    public bool AutoSenseLocalNetork { get; init; }

    /// <summary>
    /// Starts as an empty list, so a model built without ScanPorts holds no ports rather than null.
    /// </summary>
    [ColumnOrdering("Scan Ports", 8)]
    public ValueList<ushort> ScanPorts { get; init; } = new ValueList<ushort>();

    [ColumnOrdering("Included In Auto Scanning", 9)]
    public bool IncludedInAutoScanning { get; init; }

    [ColumnOrdering("Added", 10)]
    public DateTime AddedUTC { get; init; }

    [ColumnOrdering("Updated", 11)]
    public DateTime UpdatedUTC { get; init; }

    [ColumnOrdering("Use Default Ports", 12, false, true)]
    public bool UseDefaultPorts { get; init; }
}

public class NetworkRangesOverview : DataFetcherComponent<ValueList<NetworkRangeDTOV2>>
{
    [Inject] private INetworkRangeServiceV2 _networkRangeService { get; set; } = default!;
    [Inject] private INetworkAddressServiceV2 _networkAddressService { get; set; } = default!;
    [Inject] private IEliteNavigationService NavigationService { get; set; } = default!;

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();
    }

    /// <summary>
    /// Passes CancellationToken.None instead of the supplied token, so cancelling the background
    /// fetch does not reach the service call.
    /// </summary>
    protected override async Task<ValueList<NetworkRangeDTOV2>> GetDataBackgroundAsync(CancellationToken cancellationToken)
    {
        return await _networkRangeService.GetNetworkRangesAsync(CancellationToken.None);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The snapshot is read once, so the null check and all three counts use the same list.
        var data = GetDataSnapshot();
        if (data != null)
        {
            builder.OpenComponent<FluentLabel>(0);
            builder.AddComponentParameter(1, "Typo", Typography.Header);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(content => content.AddContent(0, "Network Range Overview")));
            builder.CloseComponent();
            builder.AddMarkupContent(3, "<br>");

            builder.OpenComponent<FluentGrid>(4);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(grid =>
            {
                // The first count is the list's own Count property, while the next two use LINQ's
                // Count with a predicate, each walking the whole list. "N0" adds group separators
                // and no decimals, so 1234 reads as 1,234 under an en-US culture.
                grid.AddContent(0, RenderWidget(data.Count.ToString("N0"), "Registered Ranges", new Size24.NetworkCheck()));
                grid.AddContent(1, RenderWidget(data.Count(n => n.AutoSenseLocalNetork).ToString("N0"), "Local Ranges", new Size24.DesktopSignal()));
                grid.AddContent(2, RenderWidget(data.Count(n => n.IncludedInAutoScanning).ToString("N0"), "Ranges on Auto scan", new Size24.FlashAuto()));
            }));
            builder.CloseComponent();
        }
        else
        {
            // Sequence number 6 keeps the progress bar a distinct frame from the header and grid
            // of the loaded branch.
            builder.OpenComponent<FluentProgress>(6);
            builder.CloseComponent();
        }

        // Rendered whether or not data has loaded; the Href is whatever GetAreaList returns for
        // "Networks".
        builder.AddMarkupContent(7, "<br>");
        builder.OpenComponent<FluentAnchor>(8);
        builder.AddComponentParameter(9, "Appearance", (Appearance?)Appearance.Accent);
        builder.AddComponentParameter(10, "Href", NavigationService.GetAreaList("Networks"));
        builder.AddComponentParameter(11, "IconStart", new Size16.ArrowCircleRight().WithColor(Color.Fill));
        builder.AddAttribute(12, "ChildContent", (RenderFragment)(content => content.AddContent(0, "View all Network Ranges")));
        builder.CloseComponent();
    }

    /// <summary>
    /// Returns a fragment so that each of the three calls above can be added as content inside the
    /// grid's child fragment.
    /// </summary>
    private RenderFragment RenderWidget(string statistic, string description, Icon icon) => builder =>
    {
        builder.OpenComponent<FluentGridItem>(0);
        // On medium screens each widget spans 4 of the grid's 12 columns, so all three share one
        // row; on extra-small screens each spans 12 and they stack.
        builder.AddComponentParameter(1, "md", (int?)4);
        builder.AddComponentParameter(2, "xs", (int?)12);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<OverviewWidget>(0);
            item.AddComponentParameter(1, "OverviewWidgetColor", Color.Accent);
            item.AddComponentParameter(2, "OverviewWidgetStatistic", statistic);
            item.AddComponentParameter(3, "OverviewWidgetDescription", description);
            item.AddComponentParameter(4, "OverviewWidgetIcon", icon);
            item.AddComponentParameter(5, "OverviewWidgetDestination", NavigationService.GetAreaList("Networks"));
            item.AddComponentParameter(6, "OverviewWidgetWidth", "175px");
            item.CloseComponent();
        }));
        builder.CloseComponent();
    };

    readonly NetworkRangeDTOV2[] statsList = Array.Empty<NetworkRangeDTOV2>();
}
