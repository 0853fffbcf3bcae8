/*
 * Fetches every device group through the group service and renders a small statistics panel from
 * the result. The fetched list comes back through GetDataSnapshot. While that list is present, a
 * grid holds two widgets: one shows the total number of groups and links to the groups area, the
 * other shows how many device entries sit in non-default groups. While it is null, a progress bar
 * stands in its place. A "View all Groups" link is rendered after either branch.
 */
using System.Collections.Immutable;
using ZALNOTOR.UI.Components.Components.Misc;
using ZenroRo.Core.Tools.Collections;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2;
using ZenroRo.Elite.TotalClient.Abstractions.GroupsV2;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using ZenroRo.FluentUI.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.FluentUI.AspNetCore.Components;
using Microsoft.FluentUI.AspNetCore.Components.Icons.Regular;

namespace ZALNOTOR.UI.Components.Components.Devices
{
    /// <summary>
    ///     The Overview for all Groups, where a few statistics are available.
    /// </summary>
    public class GroupOverviewView : DataFetcherComponent<ValueList<DeviceGroupDTOV2>>
    {
        /// <summary>
        ///     Injects the DeviceGroupServiceV2 for use in this component.
        /// </summary>
        [Inject]
        private IDeviceGroupServiceV2 _groupService { get; set; } = default!;

        /// <summary>
        /// Used twice during render to get the groups area list address, for the first widget's
        /// destination and for the anchor's Href.
        /// </summary>
        [Inject]
        private IEliteNavigationService NavigationService { get; set; } = default!;

        /// <summary>
        /// Only used to build one of the two refresh events in SetDataFetcherOptionsAsync.
        /// </summary>
        [Inject]
        private CEGlobalState CEGlobalState { get; set; } = default!;

        private readonly DesignCollectionDTOV2[] statsList = [];

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
        }

        /// <summary>
        /// Calls GetDeviceGroupsAsync with CancellationToken.None, not the incoming token, then
        /// casts the awaited result to ValueList so it matches the component's data type.
        /// </summary>
        protected override async Task<ValueList<DeviceGroupDTOV2>> GetDataBackgroundAsync(CancellationToken cancellationToken)
        {
            return (ValueList<DeviceGroupDTOV2>)await _groupService.GetDeviceGroupsAsync(CancellationToken.None);
        }

        protected override Task<DataFetcherOptions> SetDataFetcherOptionsAsync(DataFetcherOptions options)
        {
            // Two refresh events are built, one from the global state and one from the group
            // service, and assigned to AutomaticRefreshEvents before the options go to the base
            // implementation.
            options.AutomaticRefreshEvents = new[] { CreateRefreshEvent(CEGlobalState), CreateRefreshEvent(_groupService) };
            return base.SetDataFetcherOptionsAsync(options);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The snapshot is read once here so that both widgets and the null check below all use
            // the same list.
            var data = GetDataSnapshot();
            if (data is not null)
            {
                // Sequence numbers in this method are fixed literals, each used once. Blazor
                // compares them between renders to match up nodes, so they must stay constant for
                // each position.
                builder.AddMarkupContent(0, "<br>\r\n    ");
                builder.OpenComponent<FluentGrid>(1);
                builder.AddAttribute(2, "ChildContent", (RenderFragment)(gridBuilder =>
                {
                    gridBuilder.OpenComponent<FluentGridItem>(3);
                    gridBuilder.AddComponentParameter(4, "md", (int?)4);
                    gridBuilder.AddComponentParameter(5, "xs", (int?)12);
                    gridBuilder.AddAttribute(6, "ChildContent", (RenderFragment)(itemBuilder =>
                    {
                        itemBuilder.OpenComponent<OverviewWidget>(7);
                        itemBuilder.AddComponentParameter(8, "OverviewWidgetColor", Color.Accent);
                        // The "N0" format gives a whole number with the current culture's group
                        // separators, so 1234 groups shows as "1,234" under an en-US culture.
                        itemBuilder.AddComponentParameter(9, "OverviewWidgetStatistic", data.Count.ToString("N0"));
                        itemBuilder.AddComponentParameter(10, "OverviewWidgetDescription", "Total Groups");
                        itemBuilder.AddComponentParameter(11, "OverviewWidgetIcon", (Icon)new Size24.LayerDiagonal());
                        itemBuilder.AddComponentParameter(12, "OverviewWidgetDestination", NavigationService.GetAreaList("Groups"));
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
                        // Counts device entries across every group except those flagged default.
                        // For example, a default group with 3 devices, plus non-default groups
                        // with 2 and 1, gives 3. A device listed in two non-default groups is
                        // counted twice, because entries are counted and not made distinct.
                        var groupedDeviceCount = data
                            .Where(n => !n.DeviceGroupIsDefault)
                            .SelectMany(n => n.Devices)
                            .Count();

                        itemBuilder.OpenComponent<OverviewWidget>(19);
                        itemBuilder.AddComponentParameter(20, "OverviewWidgetColor", Color.Accent);
                        itemBuilder.AddComponentParameter(21, "OverviewWidgetStatistic", groupedDeviceCount.ToString("N0"));
                        itemBuilder.AddComponentParameter(22, "OverviewWidgetDescription", "Devices in Non-Default Groups");
                        itemBuilder.AddComponentParameter(23, "OverviewWidgetIcon", (Icon)new Size24.DesktopFlow());
                        itemBuilder.AddComponentParameter(24, "OverviewWidgetWidth", "175px");
                        itemBuilder.CloseComponent();
                    }));
                    gridBuilder.CloseComponent();
                }));
                builder.CloseComponent();
            }
            else
            {
                // When the snapshot is null, only this progress bar is rendered in place of the
                // grid.
                builder.OpenComponent<FluentProgress>(25);
                builder.CloseComponent();
            }

            // Everything from here on renders whether or not data is present, so the link to all
            // groups is always available.
            builder.AddMarkupContent(26, "<br>\r\n");
            builder.OpenComponent<FluentAnchor>(27);
            builder.AddComponentParameter(28, "Appearance", (Appearance?)Appearance.Accent);
            builder.AddComponentParameter(29, "Href", NavigationService.GetAreaList("Groups"));
            builder.AddComponentParameter(30, "IconStart", ((Icon)new Size16.ArrowCircleRight()).WithColor(Color.Fill));
            builder.AddAttribute(31, "ChildContent", (RenderFragment)(anchorBuilder =>
            {
                anchorBuilder.AddContent(32, "View all Groups");
            }));
            builder.CloseComponent();
        }
    }
}
