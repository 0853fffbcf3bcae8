/*
 * Shows one subscription's details, fetched by SubscriptionUUID through the data-fetcher base
 * class, and offers edit, export, delete and manual live-data send actions on it.
 * GetDataBackgroundAsync loads the subscription and flattens it into a SubscriptionDetailsWrapper,
 * and BuildRenderTree draws the toolbar, the header fields and the device and device-group tabs
 * from a snapshot of that wrapper. The subscription service and the global state are registered as
 * automatic refresh sources, so changes from either reload the data. The send action reads the
 * same snapshot and pushes weather, stock and news data to each device in turn, re-rendering when
 * it finishes so the button's loading state clears.
 */
using ZALNOTOR.UI.Components.Components.Common;
using ZALNOTOR.UI.Components.Components.Devices;
using ZALNOTOR.UI.Components.Components.ElitePlus.Dialogs;
using ZALNOTOR.UI.Components.Components.Tasks;
using ZenroRo.Core.Tools.BackgroundProgress;
using ZenroRo.Core.Tools.Collections;
using ZenroRo.Elite.TotalClient.Abstractions;
using ZenroRo.Elite.TotalClient.Abstractions.ElitePlus.LiveData;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using ZenroRo.Elite.TotalClient.Abstractions.RemoteServicesV2;
using ZenroRo.Elite.TotalClient.Abstractions.SubscriptionsV2;
using ZenroRo.FluentUI.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;
using Icons = Microsoft.FluentUI.AspNetCore.Components.Icons;

namespace ZALNOTOR.UI.Components.Components.ElitePlus
{
	/// <summary>
	/// This component renders subscription details information
	/// </summary>
	public class SubscriptionDetailsComponent : DataFetcherComponent<SubscriptionDetailsComponent.SubscriptionDetailsWrapper>
	{
		#region Properties.Injected

		[Inject]
		private ISubscriptionServiceV2 SubscriptionService { get; set; } = default!;

		[Inject]
		private IDialogService DialogService { get; set; } = default!;

		/// <summary>
		/// Read during rendering for ShowUUID and also registered as a refresh source, so toggling
		/// UUID display reloads and redraws the header.
		/// </summary>
		[Inject]
		private CEGlobalState CEGlobalState { get; set; } = default!;

		[Inject]
		private IEliteNavigationService NavigationService { get; set; } = default!;

		[Inject]
		private NavigationManager NavigationManager { get; set; } = default!;

		[Inject]
		public ISubscriptionDialogFactory SubscriptionDialogFactory { get; set; } = default!;

		/// <summary>
		/// Used only by the manual send path to fetch the live data that RemoteService then
		/// forwards to devices.
		/// </summary>
		[Inject]
		private ILiveDataAPI LiveDataAPI { get; set; } = default!;

		[Inject]
		private IRemoteServiceV2 RemoteService { get; set; } = default!;

		#endregion Properties.Injected

		#region Properties.External

		/// <summary>
		/// The Subscription UUID to get details from
		/// </summary>
		[Parameter]
		public string SubscriptionUUID { get; set; } = string.Empty;

		#endregion Properties.External

		#region Methods.EventHandling.Control

		private async Task OnEditButtonClicked(EventArgs e)
		{
			// The base-class helper supplies the before- and after-update callbacks handed to the
			// edit dialog, so the dialog call is built inside the lambda rather than awaited
			// directly.
			await ForegroundUpdateWithAutoRefreshHandledAsync((beforeupdatefunc, afterupdatefunc) =>
				CustomerUpsertDialog.ShowDialogEditAsync(SubscriptionUUID, DialogService, SubscriptionService, SubscriptionDialogFactory, beforeupdatefunc, afterupdatefunc, CancellationToken.None), CancellationToken.None);
		}

		/// <summary>
		/// Prompt for OK to delete the selected subscription then delete it from the API
		/// </summary>
		/// <param name="mouseEventArgs">The descriptor of the click event</param>
		private async Task DeleteSubscriptionAsync(MouseEventArgs mouseEventArgs)
		{
			// Modal, focus-trapped confirmation; the secondary "Cancel" action yields a cancelled
			// result that makes the method do nothing.
			var param = new DialogParameters()
			{
				Title = "Confirmation",
				PrimaryAction = "OK",
				SecondaryAction = "Cancel",
				TrapFocus = true,
				Modal = true,
				PreventScroll = true
			};

			IDialogReference dialog = await DialogService.ShowDialogAsync<ConfirmDialog>(new ConfirmModel("Are you sure you want to delete this subscription(s)?"), param);

			DialogResult result = await dialog.Result;

			// Only an explicit confirmation proceeds; dismissing the dialog leaves the
			// subscription untouched.
			if (result.Cancelled == false)
			{
				// The UUID is taken from the loaded data rather than the parameter. The delete
				// button only renders when data exists, so the snapshot is non-null here.
				var data = GetDataSnapshot();

				// Automatic refresh is switched off before removal. The subscription service is a
				// refresh source, so without this the removal could trigger a reload of a
				// subscription that is being deleted.
				await SetAutomaticRefreshAsync(false);

				// The service removes a batch, so the single UUID is wrapped in a one-element
				// array.
				await SubscriptionService.RemoveSubscriptionsAsync(new string[] { data.SubscriptionDetailsHeader.SubscriptionUUID }, CancellationToken.None);

				// Return to previous page
				NavigationManager.NavigateTo(NavigationService.GetAreaList("EPlusSubs"));
			}
		}

		/// <summary>
		/// Export the current data to a json file
		/// </summary>
		/// <param name="mouseEventArgs">The descriptor of the click event</param>
		private Task ButtonExportClick(MouseEventArgs mouseEventArgs)
		{
			// Exports the whole wrapper, header fields plus device and device-group UUID lists,
			// through the hidden download component captured during rendering.
			var wrappedData = GetDataSnapshot();
			return this.downloadHiddenControls.DownloadObjectAsJson(wrappedData, "subscriptions");
		}

		#endregion Methods.EventHandling.Control

		#region Methods.EventHandling.DataFetcher

		/// <summary>
		/// Set additional options for the data fetcher parameters.
		/// </summary>
		/// <returns></returns>
		protected override Task<DataFetcherOptions> SetDataFetcherOptionsAsync(DataFetcherOptions options)
		{
			// A null default means no data until the first fetch completes, and BuildRenderTree
			// renders only the hidden download component in that case.
			options.DefaultValue = null;
			// One-second throttle window for automatic refreshes triggered by the events below.
			options.AutomaticRefreshThrottleTimeSpan = TimeSpan.FromSeconds(1);
			// Refreshes on changes from the subscription service, which covers edits and removals,
			// and from the global state, which drives UUID display.
			options.AutomaticRefreshEvents =
				[
					CreateRefreshEvent(this.SubscriptionService),
					CreateRefreshEvent(this.CEGlobalState)
				];
			return base.SetDataFetcherOptionsAsync(options);
		}

		#endregion Methods.EventHandling.DataFetcher

		#region Methods.Utility

		private string BoolToStr(bool value, string trueStr, string falseStr)
		{
			return value ? trueStr : falseStr;
		}

		private string BoolToYesNo(bool value)
		{
			return BoolToStr(value, "Yes", "No");
		}

		#endregion Methods.Utility

		#region Methods.DataFetcher

		/// <summary>
		/// Background fetching method for getting the <see cref="SubscriptionDTOV2"/>
		/// </summary>
		/// <param name="cancellationToken">The token to cancel the operation</param>
		/// <returns>The task to continue when completed</returns>
		protected override async Task<SubscriptionDetailsWrapper?> GetDataBackgroundAsync(CancellationToken cancellationToken)
		{
			// An empty UUID returns no data instead of calling the service, so the page shows only
			// the hidden download component.
			if (string.IsNullOrEmpty(SubscriptionUUID))
				return null;

			// The full subscription is fetched, then reduced to display strings and counts so
			// rendering needs no further service calls.
			var subscription = await this.SubscriptionService.GetSubscriptionAsync(this.SubscriptionUUID, cancellationToken);

			// Lists are flattened for display: features ["Weather", "News"] become "Weather,
			// News", and an empty list becomes "", which BuildHeaderFields shows as "No Features
			// Enabled". The news feed type is stored as text and parsed back in
			// UpdateDataTaskAsync.
			var details = new SubscriptionDetailsWrapper.SubscriptionDetailsHeaderDTO
				(
					subscription.AddedUTC,
					subscription.UpdatedUTC,
					subscription.SubscriptionUUID,
					subscription.SubscriptionName,
					subscription.SubscriptionCode,
					subscription.SubscriptionAccessToken,
					string.Join(", ", subscription.SubscriptionFeatures),
					subscription.SubscriptionNotes,
					string.Join(", ", subscription.SubscriptionTags),
					subscription.Devices.Count,
					subscription.DeviceGroups.Count,
					subscription.NewsFeedType.ToString(),
					subscription.SubscriptionIsDefault,
					subscription.SubscriptionIsDisabled
				);

			// Device and device-group UUID lists are kept whole because the tabs use them as
			// filters and the send path iterates the devices.
			var devices = new SubscriptionDetailsWrapper.DeviceDisplayDTO
				(
					subscription.Devices,
					subscription.DeviceGroups
				);

			var result = new SubscriptionDetailsWrapper { SubscriptionDetailsHeader = details, DeviceDisplay = devices };
			return result;
		}

		private async Task UpdateDataTaskAsync()
		{
			// Works from the last loaded snapshot, so it sends nothing if no data has been fetched
			// yet.
			var data = GetDataSnapshot();
			if (data != null)
			{
				var sub = data.SubscriptionDetailsHeader;

				var token = sub.SubscriptionAccessToken;
				// Converts the stored text back to the enum, the reverse of the ToString done in
				// GetDataBackgroundAsync.
				NewsFeedType newsfeedtype = NewsFeedTypeExtensions.ParseOrDefault(sub.NewsFeedType);
				// Devices are handled one after another, each awaited in full. An exception from
				// any call leaves the method, and the remaining devices get nothing.
				foreach (var uuid in data.DeviceDisplay.Devices)
				{
					// This check does not depend on the device, so an empty token skips every
					// device: no data is sent and no screenshot is requested.
					if (string.IsNullOrEmpty(token))
						continue;

					// This is the length of the comma-joined feature text, so zero means the
					// subscription has no features enabled.
					if (sub.SubscriptionFeatures.Length == 0)
						continue;

					// Each feature is tested against the joined feature text, and each matching
					// feature is fetched and sent separately. A subscription with Weather and News
					// makes two fetch-and-send pairs per device.
					if (sub.SubscriptionFeatures.Contains(SubscriptionFeatures.Weather))
					{
						var json = await this.LiveDataAPI.GetWeatherDataAsync(token);
						await this.RemoteService.SendWeatherDataAsync(uuid, json, RemoteServiceDefaults.SendWeatherDataTimeout, CancellationToken.None);
					}
					if (sub.SubscriptionFeatures.Contains(SubscriptionFeatures.Stocks))
					{
						var json = await this.LiveDataAPI.GetStockDataAsync(token);
						await this.RemoteService.SendStockDataAsync(uuid, json, RemoteServiceDefaults.SendStockDataTimeout, CancellationToken.None);
					}
					if (sub.SubscriptionFeatures.Contains(SubscriptionFeatures.News))
					{
						var json = await this.LiveDataAPI.GetNewsDataAsync(token, newsfeedtype);
						await this.RemoteService.SendNewsDataAsync(uuid, json, RemoteServiceDefaults.SendNewsDataTimeout, CancellationToken.None);
					}

					// A screenshot is requested after the sends, and only for devices that passed
					// both checks above.
					await this.RemoteService.AquireNewScreenShotAsync(uuid, RemoteServiceDefaults.AquireNewScreenShotTimeout, CancellationToken.None);
				}
			}
		}

		#endregion Methods.DataFetcher

		#region Methods.UIEvents

		/// <summary>
		/// Send the data now
		/// </summary>
		private async Task SendData(MouseEventArgs args)
		{
			// The task is stored before it is awaited, so renders during the send see it as
			// incomplete and the Send Data button shows as loading.
			this.RemoteSendDataTask = this.UpdateDataTaskAsync();
			// When the task finishes, a re-render is queued on the component's dispatcher so the
			// loading state clears. It is tied to the component's lifetime token.
			this.RemoteSendDataTask.ContinueWith((x, state) => InvokeAsync(StateHasChanged), TaskContinuationOptions.None, LifetimeCancellationToken);
			// Handed to TaskLoadingMessageBar so the latest send is reported there.
			this.LastRemoteTask = this.RemoteSendDataTask;
			await this.RemoteSendDataTask;
		}

		#endregion Methods.UIEvents

		#region Methods.Rendering

		/// <summary>
		/// Renders the toolbar, the subscription details and the device tabs
		/// </summary>
		/// <param name="builder">The builder to render into</param>
		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			// Rendered before the data check so the reference used by the export button is
			// captured even while no data is loaded.
			builder.OpenComponent<DownloadHidden>(0);
			builder.AddComponentReferenceCapture(1, value => downloadHiddenControls = (DownloadHidden)value);
			builder.CloseComponent();

			// One snapshot feeds the toolbar and the content in a render, so both show the same
			// data.
			var data = GetDataSnapshot();
			if (data != null)
			{
				builder.OpenComponent<FluentToolbar>(2);
				builder.AddAttribute(3, "ChildContent", (RenderFragment)(toolbar => BuildToolbar(toolbar, data)));
				builder.CloseComponent();

				// LastRemoteTask is null until the first send, so the bar has no task to report
				// before that.
				builder.OpenComponent<TaskLoadingMessageBar>(4);
				builder.AddComponentParameter(5, "RemoteTask", LastRemoteTask);
				builder.AddComponentParameter(6, "BackgroundProgressDTOs", BackgroundProgressDTOs);
				builder.CloseComponent();
				builder.AddMarkupContent(7, "<br>");

				// The details card and the tabs share this centered grid.
				builder.OpenComponent<FluentGrid>(8);
				builder.AddComponentParameter(9, "Justify", JustifyContent.Center);
				builder.AddAttribute(10, "ChildContent", (RenderFragment)(grid => BuildContent(grid, data)));
				builder.CloseComponent();
			}
		}

		private void BuildToolbar(RenderTreeBuilder builder, SubscriptionDetailsWrapper data)
		{
			// The default subscription cannot be deleted from here. The Delete button is disabled
			// and given an explanatory title.
			bool isDefault = data.SubscriptionDetailsHeader.SubscriptionIsDefault;

			// Each button carries a policy string that FluentSecureButton receives alongside its
			// click handler.
			builder.OpenComponent<FluentSecureButton>(0);
			builder.AddComponentParameter(1, "Policy", "Write access on subscription screens");
			builder.AddComponentParameter(2, "IconStart", new Icons.Regular.Size20.Edit());
			builder.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnEditButtonClicked));
			builder.AddAttribute(4, "ChildContent", (RenderFragment)(content => content.AddContent(5, "Edit")));
			builder.CloseComponent();

			builder.OpenComponent<FluentSecureButton>(6);
			builder.AddComponentParameter(7, "Policy", "Read access for subscription screens");
			builder.AddComponentParameter(8, "IconStart", new Icons.Regular.Size20.SaveCopy());
			builder.AddComponentParameter(9, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ButtonExportClick));
			builder.AddAttribute(10, "ChildContent", (RenderFragment)(content => content.AddContent(11, "Export")));
			builder.CloseComponent();

			builder.OpenComponent<FluentSecureButton>(12);
			builder.AddComponentParameter(13, "Policy", "Admin");
			builder.AddComponentParameter(14, "IconStart", new Icons.Regular.Size20.Delete());
			builder.AddComponentParameter(15, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, DeleteSubscriptionAsync));
			builder.AddComponentParameter(16, "Disabled", isDefault);
			builder.AddComponentParameter(17, "Title", isDefault ? "Cannot Delete Default Subscription" : "");
			builder.AddAttribute(18, "ChildContent", (RenderFragment)(content => content.AddContent(19, "Delete")));
			builder.CloseComponent();

			builder.OpenComponent<FluentSecureButton>(20);
			builder.AddComponentParameter(21, "Title", "Sends weather, stock, and news data to devices with a valid subscription");
			builder.AddComponentParameter(22, "Policy", "Manually send live data");
			// Null before the first send, so `null == false` is false and the button is not
			// loading. While a send runs, IsCompleted is false, so it is loading.
			builder.AddComponentParameter(23, "Loading", RemoteSendDataTask?.IsCompleted == false);
			builder.AddComponentParameter(24, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SendData));
			builder.AddComponentParameter(25, "IconStart", new Icons.Regular.Size16.WeatherPartlyCloudyDay());
			builder.AddAttribute(26, "ChildContent", (RenderFragment)(content => content.AddContent(27, "Send Data")));
			builder.CloseComponent();

			builder.OpenComponent<ButtonsAutomaticRefresh>(28);
			// This component passes itself as the refresher these controls operate on.
			builder.AddComponentParameter(29, "AutomaticRefreshers", new IAutomaticRefresh[] { this });
			builder.CloseComponent();
		}

		private void BuildContent(RenderTreeBuilder builder, SubscriptionDetailsWrapper data)
		{
			// xs 12 spans the full row for the header card.
			builder.OpenComponent<FluentGridItem>(0);
			builder.AddComponentParameter(1, "Justify", (JustifyContent?)JustifyContent.Center);
			builder.AddComponentParameter(2, "xs", (int?)12);
			builder.AddAttribute(3, "ChildContent", (RenderFragment)(item =>
			{
				item.OpenComponent<FluentCard>(4);
				item.AddAttribute(5, "ChildContent", (RenderFragment)(card =>
				{
					card.OpenComponent<FluentGrid>(6);
					card.AddComponentParameter(7, "Spacing", 1);
					card.AddComponentParameter(8, "Justify", JustifyContent.FlexStart);
					card.AddAttribute(9, "ChildContent", (RenderFragment)(grid => BuildHeaderFields(grid, data.SubscriptionDetailsHeader)));
					card.CloseComponent();
				}));
				item.CloseComponent();
			}));
			builder.CloseComponent();

			// The tabs hold the device and device-group lists. The minimum height keeps the area
			// from collapsing when a list is short.
			builder.OpenComponent<FluentTabs>(10);
			builder.AddComponentParameter(11, "Width", "100%");
			builder.AddComponentParameter(12, "Style", "min-height: 300px;");
			builder.AddAttribute(13, "ChildContent", (RenderFragment)(tabs =>
			{
				tabs.OpenComponent<FluentTab>(14);
				tabs.AddComponentParameter(15, "Label", "Devices");
				tabs.AddComponentParameter(16, "LabelStyle", TabLabelStyle);
				tabs.AddComponentParameter(17, "Icon", new Icons.Regular.Size24.Tv());
				tabs.AddComponentParameter(18, "Id", "tab-1");
				tabs.AddAttribute(19, "ChildContent", (RenderFragment)(tab =>
				{
					tab.OpenComponent<DisplayDeviceList>(20);
					// Only the subscription's own devices are listed, by passing its UUIDs as the
					// filter.
					tab.AddComponentParameter(21, "DeviceUUIDFilter", data.DeviceDisplay.Devices.ToArray());
					tab.CloseComponent();
				}));
				tabs.CloseComponent();

				tabs.OpenComponent<FluentTab>(22);
				tabs.AddComponentParameter(23, "Label", "Device Groups");
				tabs.AddComponentParameter(24, "LabelStyle", TabLabelStyle);
				tabs.AddComponentParameter(25, "Icon", new Icons.Regular.Size24.LayerDiagonal());
				tabs.AddComponentParameter(26, "Id", "tab-2");
				tabs.AddAttribute(27, "ChildContent", (RenderFragment)(tab =>
				{
					tab.OpenComponent<DeviceGroupsList>(28);
					// Same filtering for groups, using the subscription's device-group UUIDs.
					tab.AddComponentParameter(29, "DeviceGroupUUIDFilter", data.DeviceDisplay.DeviceGroups.ToArray());
					tab.CloseComponent();
				}));
				tabs.CloseComponent();
			}));
			builder.CloseComponent();
		}

		private void BuildHeaderFields(RenderTreeBuilder builder, SubscriptionDetailsWrapper.SubscriptionDetailsHeaderDTO header)
		{
			// The UUID title appears only when the global state asks for it, and a change there
			// triggers a refresh.
			if (CEGlobalState.ShowUUID)
				BuildTitle(builder, 0, "UUID: " + header.SubscriptionUUID);

			// Each call takes a distinct region sequence (0 to 12), so the helpers can reuse their
			// own inner sequence numbers 0 to 14 without clashing.
			BuildTitle(builder, 1, header.SubscriptionName);

			// The columns argument is the item's xs width: 6 puts two fields on a row and 4 puts
			// three.
			BuildField(builder, 2, 6, "Subscription Code:", TextValue(header.SubscriptionCode));
			BuildField(builder, 3, 6, "Access Token:", TextValue(header.SubscriptionAccessToken));
			BuildField(builder, 4, 6, "Creation Date:", DateValue(header.CreatedDateUTC));
			BuildField(builder, 5, 6, "Updated Date:", DateValue(header.UpdatedDateUTC));
			// Whitespace-only or empty feature text is replaced with a readable placeholder.
			BuildField(builder, 6, 6, "Subscription Features:", TextValue(string.IsNullOrWhiteSpace(header.SubscriptionFeatures) ? "No Features Enabled" : header.SubscriptionFeatures));
			BuildField(builder, 7, 6, "News Feed Type:", TextValue(header.NewsFeedType));
			BuildField(builder, 8, 6, "Subscribed Devices:", TextValue(header.DeviceCount.ToString()));
			BuildField(builder, 9, 6, "Subscribed Device Groups:", TextValue(header.DeviceGroupCount.ToString()));
			BuildField(builder, 10, 4, "Default:", TextValue(BoolToStr(header.SubscriptionIsDefault, "Set as system default", "Not set as system default")));
			BuildField(builder, 11, 4, "Disabled:", TextValue(BoolToYesNo(header.SubscriptionIsDisabled)));
			// Notes take the full width and are the only caption rendered without bold.
			BuildField(builder, 12, 12, "Notes:", TextValue(string.IsNullOrWhiteSpace(header.SubscriptionNotes) ? "No Notes" : header.SubscriptionNotes), false);
		}

		private static void BuildTitle(RenderTreeBuilder builder, int sequence, string text)
		{
			// The region gives this title its own sequence scope, so the fixed inner numbers stay
			// stable wherever the title is placed.
			builder.OpenRegion(sequence);
			builder.OpenComponent<FluentGridItem>(0);
			builder.AddComponentParameter(1, "xs", (int?)12);
			builder.AddAttribute(2, "ChildContent", (RenderFragment)(item =>
			{
				item.OpenComponent<FluentLabel>(3);
				item.AddComponentParameter(4, "Typo", Typography.PageTitle);
				item.AddAttribute(5, "ChildContent", (RenderFragment)(label => label.AddContent(6, text)));
				item.CloseComponent();
			}));
			builder.CloseComponent();
			builder.CloseRegion();
		}

		private static void BuildField(RenderTreeBuilder builder, int sequence, int columns, string caption, RenderFragment value, bool boldCaption = true)
		{
			// Same region scoping as BuildTitle, so several fields can be built in a row with
			// identical inner sequence numbers.
			builder.OpenRegion(sequence);
			builder.OpenComponent<FluentGridItem>(0);
			builder.AddComponentParameter(1, "xs", (int?)columns);
			builder.AddAttribute(2, "ChildContent", (RenderFragment)(item =>
			{
				item.OpenComponent<FluentStack>(3);
				item.AddComponentParameter(4, "Orientation", Orientation.Vertical);
				item.AddAttribute(5, "ChildContent", (RenderFragment)(stack =>
				{
					stack.OpenComponent<FluentLabel>(6);
					stack.AddComponentParameter(7, "Typo", Typography.Header);
					// The Weight parameter is left out entirely when boldCaption is false, so the
					// label keeps its default weight.
					if (boldCaption)
						stack.AddComponentParameter(8, "Weight", FontWeight.Bold);
					stack.AddAttribute(9, "ChildContent", (RenderFragment)(label => label.AddContent(10, caption)));
					stack.CloseComponent();

					stack.OpenComponent<FluentCard>(11);
					stack.AddComponentParameter(12, "MinimalStyle", true);
					stack.AddComponentParameter(13, "Style", "background-color: var(--neutral-layer-1)");
					// The caller's fragment renders inside a minimal card that visually separates
					// the value from its caption.
					stack.AddAttribute(14, "ChildContent", value);
					stack.CloseComponent();
				}));
				item.CloseComponent();
			}));
			builder.CloseComponent();
			builder.CloseRegion();
		}

		/// <summary>
		/// Returns a deferred fragment. The text is rendered only when BuildField places it inside
		/// the value card.
		/// </summary>
		private static RenderFragment TextValue(string? text) => builder =>
		{
			builder.OpenComponent<FluentLabel>(0);
			builder.AddComponentParameter(1, "Typo", Typography.Body);
			builder.AddAttribute(2, "ChildContent", (RenderFragment)(label => label.AddContent(3, text)));
			builder.CloseComponent();
		};

		/// <summary>
		/// Takes a nullable value because the updated date may be null. The created date converts
		/// to it implicitly.
		/// </summary>
		private static RenderFragment DateValue(DateTime? value) => builder =>
		{
			builder.OpenComponent<FluentLabelDateTimeUTC>(0);
			builder.AddComponentParameter(1, "Typo", Typography.Body);
			builder.AddComponentParameter(2, "DateTimeUTC", value);
			builder.CloseComponent();
		};

		#endregion Methods.Rendering

		#region Fields.Rendering

		/// <summary>
		/// Accent borders shared by both tab labels.
		/// </summary>
		private const string TabLabelStyle = "border-left: 2px solid var(--accent-fill-rest); border-top: 2px solid var(--accent-fill-rest)";

		/// <summary>
		/// Assigned by the reference capture in BuildRenderTree; the export handler relies on it
		/// being set by an earlier render.
		/// </summary>
		private DownloadHidden downloadHiddenControls = default!;
		/// <summary>
		/// The most recent send task, shown by the loading message bar. It is null until SendData
		/// first runs.
		/// </summary>
		private Task LastRemoteTask = default!;
		/// <summary>
		/// Drives the Send Data button's loading state; see the null check in BuildToolbar.
		/// </summary>
		private Task RemoteSendDataTask = default!;
		private readonly BackgroundProgressDTOs BackgroundProgressDTOs;

		#endregion Fields.Rendering

		#region Closure

		/// <summary>
		/// The wrapper of data for the subscription
		/// </summary>
		/// <param name="SubscriptionDetailsHeader">The details in regards to the subscription</param>
		/// <param name="DeviceDisplay">The data to relay information for display</param>
		public record SubscriptionDetailsWrapper
		{
			/// <summary>
			/// The details of the subscription
			/// </summary>
			public SubscriptionDetailsHeaderDTO SubscriptionDetailsHeader { get; set; }

			/// <summary>
			/// The display for the device group and device details
			/// </summary>
			public DeviceDisplayDTO DeviceDisplay { get; set; }

			/// <summary>
			/// The details of the subscription
			/// </summary>
			/// <param name="CreatedDateUTC">The <see cref="DateTime"/> of which the subscription was created</param>
			/// <param name="UpdatedDateUTC">The <see cref="DateTime"/> of which the subscription was updated. <see langword="null"/> if never updated.</param>
			/// <param name="SubscriptionUUID">The UUID for the subscription</param>
			/// <param name="SubscriptionName">The name of the subscription</param>
			/// <param name="SubscriptionCode">The code assigned for the subscription</param>
			/// <param name="SubscriptionAccessToken">The access token given for the subscription</param>
			/// <param name="SubscriptionFeatures">The features enabled for the subscription</param>
			/// <param name="SubscriptionNotes">The notes for the subscription</param>
			/// <param name="SubscriptionTags">The tags assigned for the subscription</param>
			/// <param name="DeviceCount">The number of devices subscribed for the subscription</param>
			/// <param name="DeviceGroupCount">The number of groups subscribed for the subscription</param>
			/// <param name="NewsFeedType">The selected news feed type for the subscription</param>
			/// <param name="SubscriptionIsDefault">Whether the subscription is a system default</param>
			/// <param name="SubscriptionIsDisabled">Whether the subscription is disabled</param>
			public record SubscriptionDetailsHeaderDTO(DateTime CreatedDateUTC, DateTime? UpdatedDateUTC, string SubscriptionUUID, string SubscriptionName, string SubscriptionCode, string SubscriptionAccessToken, string SubscriptionFeatures, string SubscriptionNotes, string SubscriptionTags, int DeviceCount, int DeviceGroupCount, string NewsFeedType, bool SubscriptionIsDefault, bool SubscriptionIsDisabled);

			/// <summary>
			/// The devices and device groups of the subscription
			/// </summary>
			/// <param name="Devices">The devices to subscribed data too</param>
			/// <param name="DeviceGroups">The groups of devices to subscribe data too</param>
			public record DeviceDisplayDTO(ValueList<string> Devices, ValueList<string> DeviceGroups);
		}

		#endregion Closure
	}
}
