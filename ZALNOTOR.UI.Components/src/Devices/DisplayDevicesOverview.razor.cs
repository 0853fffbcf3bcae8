/*
 * Loads the device list and the ENET list in the background and reduces them to status counts, an
 * update count, the ENETs that have at least one device, and the distinct device groups. The
 * data-fetcher base class runs GetDataBackgroundAsync and stores its result, and
 * SetDataFetcherOptionsAsync registers refresh events built from CEGlobalState and the device
 * service. BuildRenderTree reads the latest snapshot and draws a row of link widgets and an
 * accordion of graph cards. The UseGroups switch decides whether the cards are built per device
 * group or per ENET address, and each card hands the graph component a filter over devices behind
 * an authorization policy.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using ZenroRo.Core.Tools.Collections;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using ZenroRo.FluentUI.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.FluentUI.AspNetCore.Components;
using Microsoft.FluentUI.AspNetCore.Components.Icons.Regular;
using ZALNOTOR.UI.Components.Components.Misc;
using Microsoft.AspNetCore.Components.Authorization;
using ZenroRo.Elite.TotalClient.Abstractions.DeviceV2;
using ZenroRo.Elite.TotalClient.Abstractions.ENETv2;

namespace ZALNOTOR.UI.Components.Components.Devices
{
	public class DisplayDevicesOverview : DataFetcherComponent<DisplayDevicesOverview.Model>
	{
		[Inject] private           IEliteNavigationService         eliteNavigationService  { get; set; }
		[Inject] private           ZenroRo.Elite.TotalClient.Abstractions.ENETv2.IENETServiceV2         enetService         { get; set; }
		[Inject] private           NavigationManager               navigationManager       { get; set; }
		[Inject] private           IDeviceServiceV2                DeviceServiceV2         { get; set; }
		[Inject] private           CEGlobalState                   CEGlobalState           { get; set; }
		
		/// <summary>
		/// Initial open state of the graph accordion item; OnExpandChange overwrites it locally,
		/// and a parent re-render that supplies the parameter again resets it.
		/// </summary>
		[Parameter] public bool ExpandGraph { get; set; } = true;
		
		/// <summary>
		/// Starts false, so the graph section first lists one card per ENET.
		/// </summary>
		private bool UseGroups;

		protected override async Task<Model?> GetDataBackgroundAsync(CancellationToken cancellationToken)
		{
			// The same list feeds every count and both card lists below, so all figures come from
			// one fetch.
			var tempDeviceList = await DeviceServiceV2.GetDevicesAsync(cancellationToken: cancellationToken);

			// A device whose status is none of these three values is counted only in TotalDevices,
			// so the three counts need not add up to the total.
			int tempDevicesOnline = tempDeviceList.Where(x => x.DeviceStatus == DeviceStatusV2.Online).ToList().Count();
			int tempDevicesOffline = tempDeviceList.Where(x => x.DeviceStatus == DeviceStatusV2.Offline).ToList().Count();
			int tempDevicesMaintenance = tempDeviceList.Where(x => x.DeviceStatus == DeviceStatusV2.Maintenance).ToList().Count();
			int tempTotalDevices = tempDeviceList.ToList().Count();
			
			var tempEnetList = await enetService.GetENETsAsync(cancellationToken: cancellationToken);


			// Addresses of ENETs that carry at least one device. For devices on ENETs A, A and B,
			// the set holds A and B, and any ENET from the ENET list with another address gets no
			// card.
			var distinctIPs = tempDeviceList.Select(x => x.ENet.IPAddress).Distinct().ToHashSet();


			// GroupUUIDs pairs each group UUID with a label such as "North(N1)" from name "North"
			// and code "N1". Distinct compares both parts, so the same UUID with a different name
			// or code yields two entries.
			return new Model()
			{
				DevicesOnline = tempDevicesOnline,
				DevicesOffline = tempDevicesOffline,
				DevicesMaintenance = tempDevicesMaintenance,
				TotalDevices = tempTotalDevices,
				ENets = tempEnetList
							 .Where(x => distinctIPs.Contains(x.ENETIPAddress))
				             .Select(x => new Mini_NetworkDTOV2
				             {
					             EnetIpAddress = x.ENETIPAddress,
					             EnetUuid      = x.ENETUUID
				             }).ToArray(),
				GroupUUIDs = tempDeviceList.Select(x => (x.DeviceGroupUUID, x.DeviceGroupName + "(" + x.DeviceGroupCode + ")")).Distinct().ToArray(),
				DeviceUpdates = tempDeviceList.Where(x => x.IsUpdateAvailable).Count()
			};
		}

		protected override Task<DataFetcherOptions> SetDataFetcherOptionsAsync(DataFetcherOptions options)
		{
			// With a null default the snapshot stays null until the first fetch finishes, and
			// BuildRenderTree then draws nothing but the progress bar.
			options.DefaultValue = null;
			options.AutomaticRefreshEvents = new DataFetcherRefreshEvent[]
				{ CreateRefreshEvent(CEGlobalState), CreateRefreshEvent(DeviceServiceV2)};

			return base.SetDataFetcherOptionsAsync(options);
		}
		
		/// <summary>
		/// Storing the new state makes the next render pass the same Expanded value back, so the
		/// item does not snap back to its old state.
		/// </summary>
		private Task OnExpandChange(bool expand)
        {
            ExpandGraph = expand;
            return Task.FromResult(true);
        }

		protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
		{
			// The progress bar is added whenever IsLoading is set, so during a refresh it can
			// appear below the previous data.
			var _data = GetDataSnapshot();
			if (_data != null)
			{
				#region |   Widgets     |

				__builder.OpenComponent<FluentGrid>(0);
				__builder.AddAttribute(1, "ChildContent", (RenderFragment)(grid =>
				{
					BuildWidget(grid, Color.Accent, _data.TotalDevices.ToString("N0"), "View All",
					            new Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size24.NetworkCheck(),
					            eliteNavigationService.GetAreaList("Displays"));
					BuildWidget(grid, Color.Success, _data.DevicesOnline.ToString("N0"), "Online",
					            new Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size24.NetworkCheck(),
					            eliteNavigationService.GetDeviceList(DeviceStatusV2.Online));
					BuildWidget(grid, Color.Error, _data.DevicesOffline.ToString("N0"), "Offline",
					            new Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size24.NetworkCheck(),
					            eliteNavigationService.GetDeviceList(DeviceStatusV2.Offline));
					BuildWidget(grid, Color.Warning, _data.DevicesMaintenance.ToString("N0"), "In Maintenance",
					            new Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size24.NetworkCheck(),
					            eliteNavigationService.GetDeviceList(DeviceStatusV2.Maintenance));
					// The update widget is left out entirely when no device reports an available
					// update.
					if (_data.DeviceUpdates > 0)
					{
						BuildWidget(grid, Color.Warning, _data.DeviceUpdates.ToString("N0"), "Updatable Devices",
						            new Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size24.ArrowUpExclamation(),
						            eliteNavigationService.GetUriUpdateHW());
					}
				}));
				__builder.CloseComponent();

				#endregion

				__builder.AddMarkupContent(2, "<br>");

				__builder.OpenComponent<FluentAccordion>(3);
				__builder.AddAttribute(4, "ChildContent", (RenderFragment)(accordion =>
				{
					accordion.OpenComponent<FluentAccordionItem>(5);
					accordion.AddComponentParameter(6, "Heading", "Display Graph");
					accordion.AddComponentParameter(7, "Expanded", ExpandGraph);
					accordion.AddComponentParameter(8, "ExpandedChanged", EventCallback.Factory.Create<bool>(this, OnExpandChange));
					accordion.AddAttribute(9, "ChildContent", (RenderFragment)(content =>
					{
						content.OpenComponent<FluentSwitch>(10);
						content.AddComponentParameter(11, "Value", UseGroups);
						// The callback is created with this component as receiver, so the change
						// re-renders it and the grid below switches between groups and ENETs.
						content.AddComponentParameter(12, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => { UseGroups = value; }));
						content.AddComponentParameter(13, "ValueExpression", (Expression<Func<bool>>)(() => UseGroups));
						content.AddAttribute(14, "ChildContent", (RenderFragment)(label => label.AddContent(15, "Organize by Device Groups")));
						content.CloseComponent();

						if (UseGroups)
						{
							content.OpenComponent<FluentGrid>(16);
							content.AddAttribute(17, "ChildContent", (RenderFragment)(grid =>
							{
								foreach (var item in _data.GroupUUIDs)
								{
									// The tuple's second part is the label built in
									// GetDataBackgroundAsync, and the filter keeps devices whose
									// group UUID equals the first part.
									BuildGraphCard(grid, item.Item2, "Read access for device groups screens", x => x.DeviceGroupUUID == item.Item1);
								}
							}));
							content.CloseComponent();
						}
						else
						{
							content.OpenComponent<FluentGrid>(18);
							content.AddAttribute(19, "ChildContent", (RenderFragment)(grid =>
							{
								foreach (var enet in _data.ENets)
								{
									// Cards are keyed by address, and the filter matches each
									// device's ENET address against this card's address.
									BuildGraphCard(grid, enet.EnetIpAddress, "Read access for ENET screens", x => x.ENet.IPAddress == enet.EnetIpAddress);
								}
							}));
							content.CloseComponent();
						}
					}));
					accordion.CloseComponent();
				}));
				__builder.CloseComponent();
			}
			if (IsLoading)
			{
				__builder.OpenComponent<FluentProgress>(20);
				__builder.CloseComponent();
			}
		}

		/// <summary>
		/// Wraps one OverviewWidget in a grid item that spans the full row on extra-small screens,
		/// half on small and a third on medium. The statistic arrives pre-formatted, so 1234
		/// devices show as "1,234" under an invariant or English culture.
		/// </summary>
		private static void BuildWidget(RenderTreeBuilder builder, Color color, string statistic, string description, Icon icon, string destination)
		{
			builder.OpenComponent<FluentGridItem>(0);
			builder.AddComponentParameter(1, "xs", 12);
			builder.AddComponentParameter(2, "sm", 6);
			builder.AddComponentParameter(3, "md", 4);
			builder.AddAttribute(4, "ChildContent", (RenderFragment)(item =>
			{
				item.OpenComponent<OverviewWidget>(5);
				item.AddComponentParameter(6, "OverviewWidgetColor", color);
				item.AddComponentParameter(7, "OverviewWidgetStatistic", statistic);
				item.AddComponentParameter(8, "OverviewWidgetDescription", description);
				item.AddComponentParameter(9, "OverviewWidgetIcon", icon);
				item.AddComponentParameter(10, "OverviewWidgetDestination", destination);
				item.AddComponentParameter(11, "OverviewWidgetWidth", "175px");
				item.CloseComponent();
			}));
			builder.CloseComponent();
		}

		/// <summary>
		/// Builds one card with a title line and a graph that is rendered only when the user
		/// satisfies the named policy, so other users see the title alone. The graph receives the
		/// current UseGroups value together with the filter that selects its devices.
		/// </summary>
		private void BuildGraphCard(RenderTreeBuilder builder, string title, string policy, Func<DeviceDTOV2, bool> filter)
		{
			RenderFragment graphs = graph =>
			{
				graph.OpenComponent<EliteDeviceGraphs>(0);
				graph.AddComponentParameter(1, "UseGroups", UseGroups);
				graph.AddComponentParameter(2, "filter", filter);
				graph.CloseComponent();
			};
			// AuthorizeView's Authorized slot expects a fragment of AuthenticationState, so the
			// same graph fragment is returned for any state.
			RenderFragment<AuthenticationState> graphsForState = _ => graphs;

			builder.OpenComponent<FluentGridItem>(0);
			builder.AddComponentParameter(1, "xs", 12);
			// A full row on extra-small screens and half a row from large screens up, so two cards
			// sit side by side there.
			builder.AddComponentParameter(2, "lg", 6);
			builder.AddAttribute(3, "ChildContent", (RenderFragment)(item =>
			{
				item.OpenComponent<FluentCard>(4);
				item.AddAttribute(5, "ChildContent", (RenderFragment)(card =>
				{
					card.OpenElement(6, "div");
					card.AddContent(7, title);
					card.CloseElement();
					card.OpenComponent<AuthorizeView>(8);
					card.AddComponentParameter(9, "Policy", policy);
					card.AddAttribute(10, "Authorized", graphsForState);
					card.CloseComponent();
				}));
				item.CloseComponent();
			}));
			builder.CloseComponent();
		}

		/// <summary>
		/// Snapshot that the fetch builds and the render reads; init-only members keep it unchanged
		/// once stored. Both list members default to empty lists, so a model built without them
		/// still renders with no cards.
		/// </summary>
		public record Model
		{
			public int              DeviceUpdates { get; init; }
			public int              TotalDevices       { get; init; }
			public int              DevicesOnline      { get; init; }
			public int              DevicesOffline     { get; init; }
			public int              DevicesMaintenance { get; init; }
			public ValueList<Mini_NetworkDTOV2> ENets { get; init; } = new ValueList<Mini_NetworkDTOV2>();
			public ValueList<(string,string)> GroupUUIDs { get; init; } = new();
		}
		/// <summary>
		/// Holds only the address and UUID of an ENET; the render uses just the address.
		/// </summary>
		public record Mini_NetworkDTOV2
		{
			public required string EnetIpAddress { get; set; }
			public required string EnetUuid { get; set; }
		}
		
	}
}
