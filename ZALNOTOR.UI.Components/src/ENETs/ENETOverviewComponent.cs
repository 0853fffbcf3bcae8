/*
 * Builds an ENET dashboard section. It fetches all devices and all ENETs, then turns each ENET
 * into one summary row holding its ports in use, its device count and its online count. Rows are
 * linked to devices by matching the ENET's IP address. Rendering shows only a progress bar until a
 * data snapshot exists. After that it shows two statistic widgets, a link to the ENET list and an
 * accordion of cards, one for each ENET that has fewer online devices than devices. Refresh events
 * built from the global state and the device service are registered in the fetcher options.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using ZenroRo.Core.Tools.Collections;
using ZenroRo.Elite.TotalClient.Abstractions.DeviceV2;
using ZenroRo.Elite.TotalClient.Abstractions.ENETv2;
using ZenroRo.FluentUI.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using CEGlobalState = ZALNOTOR.UI.Components.CEGlobalState;
using OverviewWidget = ZALNOTOR.UI.Components.Components.Misc.OverviewWidget;
using Icons = Microsoft.FluentUI.AspNetCore.Components.Icons;
using ZenroRo.Core.Tools.Abstractions;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using Microsoft.FluentUI.AspNetCore.Components;
using ZALNOTOR.UI.Components.Components.Common;
using Dialogs = ZALNOTOR.UI.Components.Components.ENETs.Dialogs;
using MermaidJS.Blazor;
using ZALNOTOR.UI.Components.Components.ENETs.Dialogs;
using ZALNOTOR.UI.Components.Components.Devices;


namespace ZALNOTOR.UI.Components.Components.ENETs;

public class ENETOverviewComponent
    : DataFetcherComponent<ValueList<ENETListView>>
{
    #region Injected Services

    [Inject]
    private CEGlobalState CEGlobalState { get; set; } = default!;

    [Inject]
    private IEliteNavigationService _eliteNavigationService { get; set; } = default!;

    [Inject]
    private IDeviceServiceV2 deviceService { get; set; } = default!;

    [Inject]
    private IENETServiceV2 enetService { get; set; } = default!;

    [Inject]
    private IBrowserTimeProvider BrowserTimeProvider { get; set; } = default!;

    [Inject]
    private IDialogService DialogService { get; set; } = default!;

    #endregion

    #region [ Page Variables ]

    private readonly IEnumerable<DeviceDTOV2> SelectedItems = [];

    #endregion

    #region [ Page Lifecycle ]

    protected override void OnInitialized()
    {
        base.OnInitialized();
    }

    #endregion

    #region DataFetcherComponent Overrides


    protected override async Task<ValueList<ENETListView>> GetDataBackgroundAsync(CancellationToken cancellationToken)
    {
        DeviceDTOV2[] temp = await deviceService.GetDevicesAsync(cancellationToken);
        return (await enetService.GetENETsAsync(cancellationToken)).Select(
            e =>
                new ENETListView
                {
                    IPAddress = e.ENETIPAddress,
                    PhysicalAddress = e.ENETPhysicalAddresses.FirstOrDefault() ?? "Unavailable",
                    PortsInUse = [.. temp.Where(d => d.ENet.IPAddress == e.ENETIPAddress).Select(n => n.ENet.Port).Distinct()],
                    NumberOfDevices = temp.Where(d => d.ENet.IPAddress == e.ENETIPAddress).Distinct().Count(),
                    DevicesOnline = temp.Where(d => d.ENet.IPAddress == e.ENETIPAddress).Where(d => d.DeviceStatus == DeviceStatusV2.Online).Count(),
                    EnetUUID = e.ENETUUID
                }).ToArray();
    }

    /// <summary>
    /// An empty list is set as the default value, and refresh events for the global state and the
    /// device service are added before the options are passed on to the base class.
    /// </summary>
    protected override Task<DataFetcherOptions> SetDataFetcherOptionsAsync(DataFetcherOptions options)
    {
        options.DefaultValue = [];
        options.AutomaticRefreshEvents = [CreateRefreshEvent(CEGlobalState), CreateRefreshEvent(deviceService)];
        return base.SetDataFetcherOptionsAsync(options);
    }

    #endregion

    #region [ Rendering ]

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // A null snapshot means there is nothing to show yet, so only the progress bar is
        // rendered.
        IQueryable<ENETListView>? data = GetDataSnapshot()?.AsQueryable();

        if (data == null)
        {
            builder.OpenComponent<FluentProgress>(59);
            builder.CloseComponent();
            return;
        }

        string enetListUrl = _eliteNavigationService.GetAreaList("ENETs");
        // An ENET counts as having offline devices when DevicesOnline < NumberOfDevices. With 2 of
        // 3 online it is listed. An ENET with no devices gives 0 < 0, so it is not listed. The
        // query is deferred and is evaluated again each time it is enumerated.
        IQueryable<ENETListView> offlineEnets = data.Where(e => e.DevicesOnline < e.NumberOfDevices);

        builder.AddMarkupContent(0, "<br>");

        builder.OpenComponent<FluentGrid>(1);
        // RenderWidgetItem uses sequence numbers from its start value to start + 3. Starting at 3
        // and 15 therefore gives 3–6 and 15–18, which do not overlap.
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(grid =>
        {
            RenderWidgetItem(grid, 3,
                data.Count().ToString("N0"),
                "Total ENETs",
                new Icons.Regular.Size24.PlugConnected(),
                enetListUrl);

            // This uses the same offline predicate as offlineEnets, so the count matches the
            // number of cards in the accordion.
            RenderWidgetItem(grid, 15,
                data.Where(n => n.DevicesOnline < n.NumberOfDevices).Count().ToString("N0"),
                "# of ENETs with offline devices",
                new Icons.Regular.Size24.WifiOff(),
                enetListUrl);
        }));
        builder.CloseComponent();

        builder.AddMarkupContent(26, "<br>");

        builder.OpenComponent<FluentAnchor>(27);
        builder.AddComponentParameter(28, "Appearance", Appearance.Accent);
        builder.AddComponentParameter(29, "Href", enetListUrl);
        builder.AddComponentParameter(30, "IconStart", new Icons.Regular.Size16.ArrowCircleRight().WithColor(Color.FillInverse));
        builder.AddAttribute(31, "ChildContent", (RenderFragment)(anchor => anchor.AddContent(32, "View all ENETs")));
        builder.CloseComponent();

        builder.OpenComponent<FluentAccordion>(33);
        builder.AddAttribute(34, "ChildContent", (RenderFragment)(accordion =>
        {
            accordion.OpenComponent<FluentAccordionItem>(35);
            accordion.AddComponentParameter(36, "Heading", "ENETS with Offline Devices");
            accordion.AddComponentParameter(37, "Expanded", true);
            accordion.AddAttribute(38, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<FluentGrid>(39);
                item.AddAttribute(40, "ChildContent", (RenderFragment)(cards =>
                {
                    foreach (ENETListView enet in offlineEnets.Distinct())
                    {
                        RenderOfflineEnetCard(cards, enet);
                    }

                    // The label appears when no ENET matches, and that includes the case where
                    // there are no ENETs at all.
                    if (!offlineEnets.Any())
                    {
                        cards.OpenComponent<FluentLabel>(55);
                        cards.AddComponentParameter(56, "Typo", Typography.Body);
                        cards.AddAttribute(57, "ChildContent", (RenderFragment)(label => label.AddContent(58, "All devices online")));
                        cards.CloseComponent();
                    }
                }));
                item.CloseComponent();
            }));
            accordion.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Each widget takes the full width on extra-small screens and a third of the width from medium
    /// up. Inside the child fragment, numbering restarts at 0 because it is a separate fragment.
    /// </summary>
    private static void RenderWidgetItem(RenderTreeBuilder builder, int sequence, string statistic, string description, Icon icon, string destination)
    {
        builder.OpenComponent<FluentGridItem>(sequence);
        builder.AddComponentParameter(sequence + 1, "md", 4);
        builder.AddComponentParameter(sequence + 2, "xs", 12);
        builder.AddAttribute(sequence + 3, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<OverviewWidget>(0);
            content.AddComponentParameter(1, "OverviewWidgetColor", Color.Accent);
            content.AddComponentParameter(2, "OverviewWidgetStatistic", statistic);
            content.AddComponentParameter(3, "OverviewWidgetDescription", description);
            content.AddComponentParameter(4, "OverviewWidgetIcon", icon);
            content.AddComponentParameter(5, "OverviewWidgetDestination", destination);
            content.AddComponentParameter(6, "OverviewWidgetWidth", "175px");
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderOfflineEnetCard(RenderTreeBuilder builder, ENETListView enet)
    {
        // The column spans of 12, 6 and 4 give one, two or three cards per row as the screen size
        // grows. The sequence numbers are constant because each call emits the same structure.
        builder.OpenComponent<FluentGridItem>(41);
        builder.AddComponentParameter(42, "xs", 12);
        builder.AddComponentParameter(43, "md", 6);
        builder.AddComponentParameter(44, "lg", 4);
        builder.AddAttribute(45, "ChildContent", (RenderFragment)(gridItem =>
        {
            gridItem.OpenComponent<FluentCard>(46);
            gridItem.AddAttribute(47, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenElement(48, "div");
                card.AddContent(49, enet.IPAddress);
                card.CloseElement();

                card.OpenComponent<EliteDeviceGraphs>(51);
                // Selecting the graph navigates to this ENET's details page, located by its UUID.
                card.AddComponentParameter(52, "OverlayNavigation", _eliteNavigationService.GetAreaDetails("ENETs", enet.EnetUUID));
                card.AddComponentParameter(53, "UseGroups", false);
                // The graph shows only devices whose ENet IP matches this ENET, which is the same
                // key used to build the counts.
                card.AddComponentParameter(54, "filter", new Func<DeviceDTOV2, bool>(x => x.ENet.IPAddress == enet.IPAddress));
                card.CloseComponent();
            }));
            gridItem.CloseComponent();
        }));
        builder.CloseComponent();
    }

    #endregion
}
