/*
 * Renders a notification summary dashboard. It fetches every notification in the background
 * through the data-fetcher base and counts them in total and per message type. Each count is shown
 * as a widget linking to the notification list, filtered by type except for the total. A progress
 * indicator replaces the grid until a snapshot exists, and the "View all Notifications" anchor is
 * rendered in both cases. Refresh events built from the global state and the notification service
 * are registered as automatic refresh triggers.
 */
using ZALNOTOR.UI.Components.Components.Misc;
using ZenroRo.Core.Tools.Collections;
using ZenroRo.Elite.TotalClient.Abstractions.NotificationV2;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using ZenroRo.FluentUI.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.FluentUI.AspNetCore.Components;
using Size16 = Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size16;
using Size24 = Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size24;

namespace ZALNOTOR.UI.Components.Components.Notifications;

public class NotificationOverviewView : DataFetcherComponent<ValueList<NotificationDTOV2>>
{
    [Inject]
    private INotificationServiceV2 _groupService { get; set; }

    [Inject]
    private IAreaNavigationService NavigationService { get; set; }
    [Inject]
    private CEGlobalState CEGlobalState { get; set; }

    private readonly ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.DesignCollectionDTOV2[] statsList = Array.Empty<ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.DesignCollectionDTOV2>();

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();
    }

    protected override async Task<ValueList<NotificationDTOV2>?> GetDataBackgroundAsync(CancellationToken cancellationToken)
    {
        // The service result is materialized with ToArray and returned as the list the base keeps
        // as its snapshot.
        return (await _groupService.GetAllNotificationsAsync()).ToArray();
    }

    protected override Task<DataFetcherOptions?> SetDataFetcherOptionsAsync(DataFetcherOptions options)
    {
        // Assigning a new array replaces any refresh events already present in the options rather
        // than adding to them, and the changed options are then handed to the base.
        options.AutomaticRefreshEvents = new[] { CreateRefreshEvent(CEGlobalState), CreateRefreshEvent(_groupService) };

        return base.SetDataFetcherOptionsAsync(options);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The snapshot is read once, so the total and every per-type count in one render come from
        // the same list.
        var data = GetDataSnapshot();
        // A null snapshot means no data has been fetched yet.
        if (data is not null)
        {
            builder.AddMarkupContent(0, "<br>\r\n    ");
            builder.OpenComponent<FluentGrid>(1);
            // Sequence numbers inside this fragment restart at 0 because it writes into its own
            // builder, so they cannot collide with the outer numbers.
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(grid =>
            {
                // N0 adds group separators and no decimals, so 1234 notifications show as "1,234"
                // under a culture that groups with commas.
                AddWidget(grid, 0, Color.Accent,
                    data.Count.ToString("N0"),
                    "Total Notifications",
                    new Size24.ServiceBell(),
                    NavigationService.GetAreaList("Notifications"));
                grid.AddMarkupContent(1, "\r\n        ");
                // Each per-type count scans the whole list again. With 3 Information and 2 Error
                // entries, the widgets show "3", "0", "0" and "2".
                AddWidget(grid, 2, Color.Info,
                    data.Count(n => n.NotificationType == MessageTypes.Information).ToString("N0"),
                    "Information",
                    new Size24.Info(),
                    NavigationService.GetAreaListFilter<MessageTypes>("Notifications", "typeFilter", MessageTypes.Information));
                grid.AddMarkupContent(3, "\r\n        ");
                AddWidget(grid, 4, Color.Success,
                    data.Count(n => n.NotificationType == MessageTypes.Success).ToString("N0"),
                    "Successes",
                    new Size24.CheckmarkCircle(),
                    NavigationService.GetAreaListFilter<MessageTypes>("Notifications", "typeFilter", MessageTypes.Success));
                grid.AddMarkupContent(5, "\r\n        ");
                AddWidget(grid, 6, Color.Warning,
                    data.Count(n => n.NotificationType == MessageTypes.Warning).ToString("N0"),
                    "Warnings",
                    new Size24.Warning(),
                    NavigationService.GetAreaListFilter<MessageTypes>("Notifications", "typeFilter", MessageTypes.Warning));
                grid.AddMarkupContent(7, "\r\n        ");
                AddWidget(grid, 8, Color.Error,
                    data.Count(n => n.NotificationType == MessageTypes.Error).ToString("N0"),
                    "Errors",
                    new Size24.ErrorCircle(),
                    NavigationService.GetAreaListFilter<MessageTypes>("Notifications", "typeFilter", MessageTypes.Error));
            }));
            builder.CloseComponent();
        }
        else
        {
            // Sequence numbers 3 onward follow both branches, so numbering stays ascending
            // whichever branch runs.
            builder.OpenComponent<FluentProgress>(3);
            builder.CloseComponent();
        }
        // Markup and anchor are outside the if/else, so the link to the full list shows even while
        // loading.
        builder.AddMarkupContent(4, "<br>\r\n");
        builder.OpenComponent<FluentAnchor>(5);
        builder.AddComponentParameter(6, "Appearance", (Appearance?)Appearance.Accent);
        builder.AddComponentParameter(7, "Href", NavigationService.GetAreaList("Notifications"));
        builder.AddComponentParameter(8, "IconStart", new Size16.ArrowCircleRight().WithColor(Color.Fill));
        builder.AddAttribute(9, "ChildContent", (RenderFragment)(content => content.AddContent(0, "View all Notifications")));
        builder.CloseComponent();
    }

    /// <summary>
    /// Each widget sits in its own region, so the caller spends one sequence number per widget and
    /// the numbering inside restarts at 0.
    /// </summary>
    private static void AddWidget(RenderTreeBuilder builder, int sequence, Color color, string statistic, string description, Icon icon, string destination)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<FluentGridItem>(0);
        // Spans of 3, 4 and 12 of 12 columns fit four, three or one widget per row. The five
        // widgets therefore wrap to a second row on large screens.
        builder.AddComponentParameter(1, "lg", (int?)3);
        builder.AddComponentParameter(2, "md", (int?)4);
        builder.AddComponentParameter(3, "xs", (int?)12);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<OverviewWidget>(0);
            item.AddComponentParameter(1, "OverviewWidgetColor", color);
            item.AddComponentParameter(2, "OverviewWidgetStatistic", statistic);
            item.AddComponentParameter(3, "OverviewWidgetDescription", description);
            item.AddComponentParameter(4, "OverviewWidgetIcon", icon);
            item.AddComponentParameter(5, "OverviewWidgetDestination", destination);
            item.AddComponentParameter(6, "OverviewWidgetWidth", "175px");
            item.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }
}
