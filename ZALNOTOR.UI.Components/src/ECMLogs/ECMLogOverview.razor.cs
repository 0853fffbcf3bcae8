/*
 * Builds a log dashboard. It loads every log entry through the log viewer service, newest first,
 * and renders a grid of six count cards: one for the total and five for single log levels. Each
 * card links to the Logs area, and the level cards pass that level as the "typeFilter" value. The
 * base data fetcher reloads the data whenever the global state or the log service raises its
 * refresh event. Rendering reads its latest snapshot and shows a progress bar while the snapshot
 * is null. A "View all Logs" link is rendered below in both cases.
 */
using Blazored.LocalStorage;
using ZALNOTOR.UI.Components.Components.Misc;
using ZenroRo.Elite.Jobs.Abstractions;
using ZenroRo.Elite.TotalClient.Abstractions.LoggingV2;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using ZenroRo.FluentUI.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;
using Microsoft.FluentUI.AspNetCore.Components;
using Microsoft.JSInterop;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ZALNOTOR.UI.Components.Components.ECMLogs;

public class ECMLogOverview : DataFetcherComponent<ZenroRo.Core.Tools.Collections.ValueList<ZenroRo.Elite.TotalClient.Abstractions.LoggingV2.LogEntryDTOV2>>
{
    [Inject]
    private ILogViewerServiceV2 _groupService{ get; set; } = null!;

    [Inject]
    private IAreaNavigationService NavigationService { get; set; } = null!;

    [Inject]
    private CEGlobalState CEGlobalState { get; set; } = null!;

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();
    }

    /// <summary>
    /// Asks for offset 0, a count of int.MaxValue and an always-true predicate, which returns the
    /// whole log set. ToArray materializes the result, which is then returned as the declared list
    /// type.
    /// </summary>
    protected override async Task<ZenroRo.Core.Tools.Collections.ValueList<ZenroRo.Elite.TotalClient.Abstractions.LoggingV2.LogEntryDTOV2>> GetDataBackgroundAsync(CancellationToken cancellationToken)
    {
        return (await _groupService.GetLogsOrderedByWhenDescendingAsync(0, int.MaxValue, x => true, CancellationToken.None))
        .ToArray();
    }

    protected override Task<DataFetcherOptions> SetDataFetcherOptionsAsync(DataFetcherOptions options)
    {
        // The assignment replaces any refresh events already in the options with these two
        // sources, so a change in either one triggers a reload.
        options.AutomaticRefreshEvents = [CreateRefreshEvent(CEGlobalState), CreateRefreshEvent(_groupService)];
        return base.SetDataFetcherOptionsAsync(options);
    }

    private readonly ZenroRo.Elite.TotalClient.Abstractions.LoggingV2.LogEntryDTOV2[] statsList = [];

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // The snapshot is read once into a local, so every count in this render comes from the
        // same list reference.
        var _data = GetDataSnapshot();

        if (_data is not null)
        {
            __builder.AddMarkupContent(0, "<br>");
            __builder.OpenComponent<FluentGrid>(1);
            // Each card gets its own outer sequence number, from 3 to 8. AddWidgetItem wraps each
            // card in a region, so the inner sequence numbers can restart at 0 without clashing.
            __builder.AddAttribute(2, "ChildContent", (RenderFragment)(gridBuilder =>
            {
                AddWidgetItem(gridBuilder, 3,
                    Color.Accent,
                    _data.Count.ToString("N0"),
                    "Total Logs",
                    new Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size24.ServiceBell(),
                    NavigationService.GetAreaList("Logs"));

                // Each level count scans the whole list again. For example, 10 entries with 3 at
                // Information give "3". The "N0" format adds culture group separators, so 12345
                // shows as "12,345" under en-US.
                AddWidgetItem(gridBuilder, 4,
                    Color.Info,
                    _data.Where(n => n.LogLevel == LogLevel.Information).Count().ToString("N0"),
                    "Information",
                    new Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size24.Info(),
                    NavigationService.GetAreaListFilter<LogLevel>("Logs", "typeFilter", LogLevel.Information));

                // Entries whose level is LogLevel.None are counted and labelled as "Successes",
                // and their link filters on None.
                AddWidgetItem(gridBuilder, 5,
                    Color.Success,
                    _data.Where(n => n.LogLevel == LogLevel.None).Count().ToString("N0"),
                    "Successes",
                    new Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size24.CheckmarkCircle(),
                    NavigationService.GetAreaListFilter<LogLevel>("Logs", "typeFilter", LogLevel.None));

                AddWidgetItem(gridBuilder, 6,
                    Color.Warning,
                    _data.Where(n => n.LogLevel == LogLevel.Warning).Count().ToString("N0"),
                    "Warnings",
                    new Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size24.Warning(),
                    NavigationService.GetAreaListFilter<LogLevel>("Logs", "typeFilter", LogLevel.Warning));

                AddWidgetItem(gridBuilder, 7,
                    Color.Error,
                    _data.Where(n => n.LogLevel == LogLevel.Error).Count().ToString("N0"),
                    "Errors",
                    new Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size24.ErrorCircle(),
                    NavigationService.GetAreaListFilter<LogLevel>("Logs", "typeFilter", LogLevel.Error));

                AddWidgetItem(gridBuilder, 8,
                    Color.Error,
                    _data.Where(n => n.LogLevel == LogLevel.Critical).Count().ToString("N0"),
                    "Critical Errors",
                    new Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size24.Warning(),
                    NavigationService.GetAreaListFilter<LogLevel>("Logs", "typeFilter", LogLevel.Critical));
            }));
            __builder.CloseComponent();
        }
        else
        {
            // A null snapshot means no data has arrived yet, so a progress bar takes the grid's
            // place.
            __builder.OpenComponent<FluentProgress>(9);
            __builder.CloseComponent();
        }

        // This trailing link is outside the if/else and renders even while data is loading.
        __builder.AddMarkupContent(10, "<br>");
        __builder.OpenComponent<FluentAnchor>(11);
        __builder.AddComponentParameter(12, "Appearance", (Appearance?)Appearance.Accent);
        __builder.AddComponentParameter(13, "Href", NavigationService.GetAreaList("Logs"));
        __builder.AddComponentParameter(14, "IconStart", (new Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size16.ArrowCircleRight()).WithColor(Color.Fill));
        __builder.AddAttribute(15, "ChildContent", (RenderFragment)(contentBuilder =>
        {
            contentBuilder.AddContent(0, "View all Logs");
        }));
        __builder.CloseComponent();
    }

    /// <summary>
    /// Wraps one OverviewWidget in a responsive grid item. In a 12-column grid, lg=3 fits four
    /// cards per row, md=4 fits three, and xs=12 gives each card a full row. Every card has the
    /// same fixed width of 175px.
    /// </summary>
    private static void AddWidgetItem(RenderTreeBuilder builder, int sequence, Color color, string statistic, string description, Icon icon, string destination)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<FluentGridItem>(0);
        builder.AddComponentParameter(1, "lg", (int?)3);
        builder.AddComponentParameter(2, "md", (int?)4);
        builder.AddComponentParameter(3, "xs", (int?)12);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(itemBuilder =>
        {
            itemBuilder.OpenComponent<OverviewWidget>(0);
            itemBuilder.AddComponentParameter(1, "OverviewWidgetColor", color);
            itemBuilder.AddComponentParameter(2, "OverviewWidgetStatistic", statistic);
            itemBuilder.AddComponentParameter(3, "OverviewWidgetDescription", description);
            itemBuilder.AddComponentParameter(4, "OverviewWidgetIcon", icon);
            itemBuilder.AddComponentParameter(5, "OverviewWidgetDestination", destination);
            itemBuilder.AddComponentParameter(6, "OverviewWidgetWidth", "175px");
            itemBuilder.CloseComponent();
        }));
        builder.CloseComponent();
        // The region closes after the grid item so the builder's open and close frames stay nested
        // in the right order.
        builder.CloseRegion();
    }
}
