/*
 * Fetches the scan job history in the background and renders a dashboard card with the number of
 * scan reports, plus a link to the full report list. The data-fetcher base class calls
 * GetDataBackgroundAsync to load the data. SetDataFetcherOptionsAsync gives the base class the
 * global state and the scanning service as automatic refresh events. BuildRenderTree reads the
 * latest snapshot on each render and shows a progress bar until a result exists. The link to the
 * list is rendered whether or not the data has loaded.
 */
using ZenroRo.Core.Tools.Collections;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using ZenroRo.Elite.TotalClient.Abstractions.Networks;
using ZenroRo.Elite.TotalClient.Abstractions.ScannerV2;
using ZenroRo.FluentUI.Common;
using ZALNOTOR.UI.Components.Components.Misc;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.FluentUI.AspNetCore.Components;
using static Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size24;
using Color = Microsoft.FluentUI.AspNetCore.Components.Color;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ZALNOTOR.UI.Components.Components.Scans
{
    public class ScanReportOverview : DataFetcherComponent<ValueList<GetScanJobHistoryResponseDTO>>
    {
        private readonly NetworkRangeDTOV2[] statsList = [];

        [Inject]
        private IScanningServiceV2 _scanningService { get; set; }

        [Inject]
        private INetworkAddressServiceV2 _networkAddressService { get; set; }

        [Inject]
        private IEliteNavigationService NavigationService { get; set; }

        [Inject]
        private CEGlobalState CEGlobalState { get; set; }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
        }

        /// <summary>
        /// The history is materialised with ToArray and returned as the ValueList type that the
        /// base class stores and later returns from GetDataSnapshot.
        /// </summary>
        protected override async Task<ValueList<GetScanJobHistoryResponseDTO>> GetDataBackgroundAsync(CancellationToken cancellationToken)
        {
            return (await _scanningService.GetScanJobHistoryAsync()).ToArray();
        }

        protected override Task<DataFetcherOptions> SetDataFetcherOptionsAsync(DataFetcherOptions options)
        {
            // Assigning a new array replaces any refresh events already on the options, and this
            // happens before the base implementation receives them.
            options.AutomaticRefreshEvents = [
                CreateRefreshEvent(CEGlobalState),
                CreateRefreshEvent(_scanningService)
            ];
            return base.SetDataFetcherOptionsAsync(options);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // A null snapshot is treated as not yet loaded, and the else branch renders a progress
            // bar in place of the header and grid.
            var data = GetDataSnapshot();
            if (data is not null)
            {
                // The sequence numbers are hard-coded so Blazor's diffing can match frames between
                // renders. They must stay unique within this method, including inside the nested
                // fragments, so renumber carefully when adding elements.
                builder.OpenComponent<FluentLabel>(0);
                builder.AddComponentParameter(1, "Typo", Typography.Header);
                builder.AddAttribute(2, "ChildContent", (RenderFragment)(labelBuilder =>
                {
                    labelBuilder.AddContent(3, "Scan Report Overview");
                }));
                builder.CloseComponent();
                builder.AddMarkupContent(4, "<br>\r\n    ");
                builder.OpenComponent<FluentGrid>(5);
                builder.AddAttribute(6, "ChildContent", (RenderFragment)(gridBuilder =>
                {
                    gridBuilder.OpenComponent<FluentGridItem>(7);
                    // On the 12-column grid the item takes a third of the row from medium width
                    // up, and the full row on extra-small screens.
                    gridBuilder.AddComponentParameter(8, "md", (int?)4);
                    gridBuilder.AddComponentParameter(9, "xs", (int?)12);
                    gridBuilder.AddAttribute(10, "ChildContent", (RenderFragment)(itemBuilder =>
                    {
                        itemBuilder.OpenComponent<OverviewWidget>(11);
                        itemBuilder.AddComponentParameter(12, "OverviewWidgetColor", Color.Accent);
                        // "N0" gives a whole number with group separators; for example, 1234
                        // renders as "1,234" under an en-US culture.
                        itemBuilder.AddComponentParameter(13, "OverviewWidgetStatistic", data.Count.ToString("N0"));
                        itemBuilder.AddComponentParameter(14, "OverviewWidgetDescription", "Scan Reports");
                        itemBuilder.AddComponentParameter(15, "OverviewWidgetIcon", (Icon)new NetworkCheck());
                        // This is the same destination that the anchor below uses, so the card and
                        // the link lead to the same area.
                        itemBuilder.AddComponentParameter(16, "OverviewWidgetDestination", NavigationService.GetAreaList("ScanReports"));
                        itemBuilder.AddComponentParameter(17, "OverviewWidgetWidth", "175px");
                        itemBuilder.CloseComponent();
                    }));
                    gridBuilder.CloseComponent();
                }));
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<FluentProgress>(18);
                builder.CloseComponent();
            }
            // Everything from here is outside the null check, so the line break and the link are
            // shown during loading as well.
            builder.AddMarkupContent(19, "<br>\r\n");
            builder.OpenComponent<FluentAnchor>(20);
            builder.AddComponentParameter(21, "Appearance", (Appearance?)Appearance.Accent);
            builder.AddComponentParameter(22, "Href", NavigationService.GetAreaList("ScanReports"));
            builder.AddComponentParameter(23, "IconStart", new Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size16.ArrowCircleRight().WithColor(Color.Fill));
            builder.AddAttribute(24, "ChildContent", (RenderFragment)(anchorBuilder =>
            {
                anchorBuilder.AddContent(25, "View all Scan Reports");
            }));
            builder.CloseComponent();
        }
    }
}
