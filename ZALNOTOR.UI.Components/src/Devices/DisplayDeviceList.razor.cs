/*
 * Shows the user's display devices in a Fluent data grid, with a toolbar, per-column filters,
 * multi-row selection, saved column layouts and paging. The base data fetcher calls
 * GetDataBackgroundAsync to load devices from the device service, wrap each one in ModelWrapper
 * and carry the current selection over to the new objects. It also re-fetches when the global
 * state or the device service raises a refresh event. BuildRenderTree takes the latest snapshot
 * and passes it through ApplyFilter into the grid. BuildGridColumns then adds one column for each
 * visible entry in the column layout manager, which loads its saved state after the first render.
 * Selection changes go through the SelectedItems property, which tells the parent only when the
 * set of device UUIDs actually changes.
 */
#pragma warning disable CS0108 // Member hides inherited member; missing new keyword

using ZALNOTOR.UI.Components.Components.Common;
using ZALNOTOR.UI.Components.Components.Tasks;
using ZenroRo.Core.Tools.Collections;
using ZenroRo.Elite.TotalClient.Abstractions.CommonV2;
using ZenroRo.Elite.TotalClient.Abstractions.DeviceV2;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using ZenroRo.FluentUI.Common;
using ZenroRo.FluentUI.Common.DataGrid.ColumnLayouts;
using ZALNOTOR.UI.Components.Components.Devices.Dialogs;
using ZenroRo.Elite.TotalClient.Abstractions.SubscriptionsV2;
using ZenroRo.FluentUI.Common.DataGrid;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.FluentUI.AspNetCore.Components;
using Microsoft.FluentUI.AspNetCore.Components.Icons.Regular;
using System.Linq.Expressions;

namespace ZALNOTOR.UI.Components.Components.Devices
{
	public class DisplayDeviceList : DataFetcherComponent<ValueList<DisplayDeviceList.ModelWrapper>>
	{
		/// <summary>
		/// Row type for the grid. As a record it compares by its DeviceListModel, but the grid keys
		/// rows by DeviceUUID (ItemKey), and the selection is rebuilt by UUID after every fetch.
		/// </summary>
		public record ModelWrapper(DeviceListModel DeviceListModel);

		[Inject]
		IColumnLayoutManagerFactory ColumnLayoutManagerFactory { get; set; } = default!;

		[Inject]
		CEGlobalState CEGlobalState { get; set; } = default!;

		[Inject]
		IEliteNavigationService EliteNavigationService { get; set; } = default!;

		[Inject]
		IDeviceServiceV2 DeviceService { get; set; } = default!;

		[Inject]
		IDialogService DialogService { get; set; } = default!;

		[Inject]
		Blazored.LocalStorage.ILocalStorageService LocalStorageService { get; set; } = default!;

		[Inject]
		ILogger<DisplayDeviceList> Logger { get; set; } = default!;

		[Inject]
		IDeviceDialogFactory DeviceDialogFactory { get; set; } = default!;

		/// <summary>
		/// Controls whether the toolbar shows the "Show All" link to the full Displays list.
		/// </summary>
		[Parameter]
		public bool ShowAllVisible { get; set; } = true;

		/// <summary>
		/// Key the column layout manager stores its layout under, so each host of this list can
		/// keep its own column choices.
		/// </summary>
		[Parameter]
		public string ColumnLayoutKey { get; set; } = "DisplayDeviceList";

		/// <summary>
		/// Applied to each column description when the layout manager is created; the default
		/// leaves columns unchanged.
		/// </summary>
		[Parameter]
		public Func<ColumnDTO, ColumnDTO> ColumnLayoutTransformation { get; set; } = x => x;

		/// <summary>
		/// Initial status filter. OnParametersSet copies it into _deviceStatusFilterCopy, and the
		/// checkboxes edit only that copy.
		/// </summary>
		[Parameter]
		public DeviceStatusV2[]? DeviceStatusFilter { get; set; }

		/// <summary>
		/// When set, only devices whose UUID is in this array are fetched into the list; null means
		/// no UUID restriction.
		/// </summary>
		[Parameter]
		public string[]? DeviceUUIDFilter { get; set; }

		[Parameter]
		public Func<DeviceDTOV2, bool>? FilterDevices { get; set; }

		[Parameter]
		public bool ShowToolBar { get; set; } = true;

		/// <summary>
		/// Receives the selected device UUIDs each time the selection set changes; SelectedItems
		/// raises it.
		/// </summary>
		[Parameter]
		public EventCallback<string[]> OnSelectedItemsChanged { get; set; }

		/// <summary>
		/// 150 is only the starting value; BuildRenderTree overwrites ItemsPerPage from
		/// CEGlobalState on every render.
		/// </summary>
		readonly PaginationState pagination = new PaginationState { ItemsPerPage = 150 };

		/// <summary>
		/// Text filters set by the column search boxes. ApplyFilter skips any filter that is empty.
		/// </summary>
		string nameFilter = string.Empty;
		string iPFilter = string.Empty;
		string uuidFilter = string.Empty;

		/// <summary>
		/// Working copy of the status filter. Null means no status filter. A list with entries
		/// keeps only rows whose status is in it.
		/// </summary>
		List<DeviceStatusV2>? _deviceStatusFilterCopy;

		/// <summary>
		/// Nullable so the select column can show a third, mixed state; this class itself only ever
		/// sets true or false here.
		/// </summary>
		bool? SelectAll = false;

		IEnumerable<ModelWrapper> selectedItems = Array.Empty<ModelWrapper>();

		/// <summary>
		/// Every change to the selection goes through this setter. It compares the UUIDs in order
		/// before and after, and raises OnSelectedItemsChanged only when they differ. So
		/// re-wrapping the same devices after a refresh does not notify the parent, but the same
		/// UUIDs in a different order count as a change.
		/// </summary>
		IEnumerable<ModelWrapper> SelectedItems
		{
			get => selectedItems;
			set
			{
				var before = selectedItems.Select(x => x.DeviceListModel.DeviceUUID).ToArray();
				var after = value.Select(x => x.DeviceListModel.DeviceUUID).ToArray();

				selectedItems = value;

				if (!before.SequenceEqual(after))
				{
					OnSelectedItemsChanged.InvokeAsync(after);
				}
			}
		}

		/// <summary>
		/// Lets a parent select rows by UUID. Keys that match no device in the current snapshot are
		/// dropped, and the assignment goes through SelectedItems so the change callback follows
		/// its usual rule.
		/// </summary>
		public void SetSelectedItems(string[] newSelectedKeys)
		{
			var newSelected = GetDataSnapshot().Where(x => newSelectedKeys.Contains(x.DeviceListModel.DeviceUUID)).ToArray();
			SelectedItems = newSelected.ToArray();
		}

		IColumnLayoutManager columnLayoutManager = null!;

		FluentDataGrid<ModelWrapper> dataGrid = null!;

		/// <summary>
		/// Set by the reference capture in BuildRenderTree, so it exists only once the component
		/// has rendered; export relies on it.
		/// </summary>
		ZALNOTOR.UI.Components.Components.Tasks.DownloadHidden? _downloadhiddencontrol { get; set; }

		/// <summary>
		/// Called on each input event of the name search box, so the grid filters as the user
		/// types. Values that are not strings are ignored.
		/// </summary>
		private void HandleNameFilter(ChangeEventArgs args)
		{
			if (args.Value is string value)
			{
				nameFilter = value;
			}
		}

		private void HandleiPFilter(ChangeEventArgs args)
		{
			if (args.Value is string value)
			{
				iPFilter = value;
			}
		}

		private void HandleUUIDFilter(ChangeEventArgs args)
		{
			if (args.Value is string value)
			{
				uuidFilter = value;
			}
		}

		/// <summary>
		/// Wraps a key selector into an ascending GridSort for a TemplateColumn's SortBy. The grid
		/// decides the actual direction when the user sorts.
		/// </summary>
		GridSort<ModelWrapper> SortMaker<U>(Expression<Func<ModelWrapper, U>> expression)
		{
			return GridSort<ModelWrapper>.ByAscending(expression);
		}

		/// <summary>
		/// Creates the layout manager before the base runs, because BuildRenderTree and
		/// BuildToolbar read it on every render. The subscription makes layout edits re-render the
		/// grid.
		/// </summary>
		protected override async Task OnInitializedAsync()
		{
			columnLayoutManager = ColumnLayoutManagerFactory.Create<DeviceListModel>(ColumnLayoutKey, ColumnLayoutTransformation);
			columnLayoutManager.SomethingChanged += ColumnLayoutManager_SomethingChanged;

			await base.OnInitializedAsync();
		}

		/// <summary>
		/// The manager may raise this outside the renderer's context, so StateHasChanged is sent
		/// through InvokeAsync.
		/// </summary>
		Task ColumnLayoutManager_SomethingChanged(object? sender, EventArgs eventArgs)
			=> InvokeAsync(StateHasChanged);

		/// <summary>
		/// Unsubscribes so the layout manager no longer holds this component or calls
		/// StateHasChanged on it after disposal.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				columnLayoutManager.SomethingChanged -= ColumnLayoutManager_SomethingChanged;
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Saved layouts are loaded only after the first render. Until then
		/// columnLayoutManager.IsLoading hides every data column and marks the grid as loading, and
		/// the extra StateHasChanged draws the loaded columns.
		/// </summary>
		protected override async Task OnAfterRenderAsync(bool firstRender)
		{
			if (firstRender)
			{
				await columnLayoutManager.LoadStateAsync(LifetimeCancellationToken);
				await InvokeAsync(StateHasChanged);
			}

			await base.OnAfterRenderAsync(firstRender);
		}

		/// <summary>
		/// Runs on every parameter set, so any checkbox changes the user made are replaced by the
		/// parent's DeviceStatusFilter again. ToList copies the array, so later edits never touch
		/// the caller's array.
		/// </summary>
		protected override void OnParametersSet()
		{
			_deviceStatusFilterCopy = DeviceStatusFilter?.ToList() ?? null;

			base.OnParametersSet();
		}

		/// <summary>
		/// Downloads the selected wrappers as JSON under the name "Devices". The toolbar disables
		/// the Export button when nothing is selected.
		/// </summary>
		public Task ButtonExportClick(MouseEventArgs mouseEventArgs)
		{
			return _downloadhiddencontrol!.DownloadObjectAsJson(SelectedItems, "Devices");
		}

		/// <summary>
		/// Asks for confirmation in a modal dialog, then removes every selected device in one
		/// service call and asks the base to reload. If the user cancels, nothing changes.
		/// </summary>
		private async Task DeleteDevice()
		{
			var dialogParameters = new DialogParameters
			{
				Title = $"Confirmation",
				PrimaryAction = "OK",
				SecondaryAction = "Cancel",
				TrapFocus = true,
				Modal = true,
				PreventScroll = true,
			};

			var dialog = await DialogService.ShowDialogAsync<ConfirmDialog>(new ConfirmModel("Are you sure you want to delete this device?"), dialogParameters);
			var dialogResult = await dialog.Result;
			if (!dialogResult.Cancelled)
			{
				var uUIDs = SelectedItems.Select(d => d.DeviceListModel.DeviceUUID).ToArray();
				await DeviceService.RemoveDevicesAsync(uUIDs, CancellationToken.None);
				ManualRefreshDataAsync();
				return;
			}
		}

		/// <summary>
		/// Acts only when exactly one row is selected, which matches the Disabled rule of the Edit
		/// button. The list reloads only if the edit dialog was not cancelled.
		/// </summary>
		private async Task EditDevice()
		{
			if (SelectedItems.Count() != 1)
			{
				return;
			}

			DeviceListModel deviceListModel = SelectedItems.Select(x => x.DeviceListModel).Single();

			var dialogResult = await DeviceDialogFactory.OpenEditDialogAsync(deviceListModel.DeviceUUID, CancellationToken.None);
			if (!dialogResult.Cancelled)
			{
				ManualRefreshDataAsync();
				return;
			}
		}

		/// <summary>
		/// Fetches all devices, applies the DeviceUUIDFilter parameter and then the FilterDevices
		/// predicate, and flattens each device into a DeviceListModel. Nullable source values
		/// become defaults here: no override subscription gives an empty string, no status time
		/// gives DateTime.MinValue, and no subscription source gives a new empty DTO. Tags are
		/// joined, so tags a and b become "a, b".
		/// </summary>
		protected override async Task<ValueList<ModelWrapper>?> GetDataBackgroundAsync(CancellationToken cancellationToken)
		{
			var devices = await DeviceService.GetDevicesAsync(CancellationToken.None);

			if (DeviceUUIDFilter is not null)
			{
				devices = devices.Where(x => DeviceUUIDFilter.Contains(x.DeviceUUID)).ToArray();
			}

			// Orientation and AspectRatio both take the Resolution value; the columns for them are
			// built from Resolution through their own column components. LastLocatorCode is shown
			// through the "##-###" pattern, so a numeric code 12345 reads "12-345".
			var returnList = devices
			.Where(d => FilterDevices == null || FilterDevices(d))
			.Select(d =>
			new DeviceListModel
			{
				DeviceUUID = d.DeviceUUID,
				DeviceName = d.DeviceName,
				SubscriptionUUID = d.OverriddenSubscriptionUUID ?? string.Empty,
				DeviceCode = d.DeviceCode,
				DeviceGroupName = d.DeviceGroupName,
				DeviceScreenShotUUIDsLength = d.DeviceScreenShotUUIDs.Count,
				Resolution = d.Resolution,
				Orientation = d.Resolution,
				AspectRatio = d.Resolution,
				DeviceStatus = d.DeviceStatus,
				DeviceStatusSinceUTC = d.DeviceStatusSinceUTC ?? DateTime.MinValue,
				AddedUTC = d.AddedUTC,
				UpdatedUTC = d.UpdatedUTC,
				DeviceTags = string.Join(", ", d.DeviceTags),
				DeviceNotes = d.DeviceNotes,
				IPAddress = d.LocalNet.IPAddress,
				DeviceGroupUUID = d.DeviceGroupUUID,
				SubscriptionSource = d.SubscriptionSource ?? new SubscriptionSourceObjectDTOV2(),
				ExecutablePath = d.ExecutablePath,
				ParamConfigFilename = d.ParamConfigFilename,
				ProductVersion = d.ProductVersion,
				IsUnsupportedVersion = d.IsUnsupportedVersion,
				IsUpdateAvailable = d.IsUpdateAvailable,
				LastLocatorCode = d.LastLocatorCode?.ToString("##-###") ?? string.Empty,
				DesignCollectionUUID = d.DesignCollectionUUID,
				TimeZone = d.TimeZone
			}).ToArray();

			// make sure we have an up-to-date copy of our DataWrapper objects
			var map = SelectedItems.Select(x => x.DeviceListModel.DeviceUUID).ToHashSet();
			// Every fetch makes new wrapper objects, so the old selection objects would no longer
			// match grid rows by reference. The selection is rebuilt by UUID: if A and C were
			// selected and the fresh data holds A, B and C, the new wrappers for A and C are
			// selected. A device that has disappeared drops out of the selection.
			var currentDborData = returnList.Select(d => new ModelWrapper(d)).ToArray();

			// since the data is freshly recreated we need to tell the datagrid about the new objects that are supposed to be in the current selection
			SelectedItems = currentDborData.Where(x => map.Contains(x.DeviceListModel.DeviceUUID)).ToArray();

			return currentDborData;
		}

		/// <summary>
		/// Starts with an empty list so the grid has data before the first fetch. It also registers
		/// refreshes driven by the global state and by the device service, so changes there reload
		/// the list.
		/// </summary>
		protected override Task<DataFetcherOptions> SetDataFetcherOptionsAsync(DataFetcherOptions options)
		{
			options.DefaultValue = new ValueList<ModelWrapper>();

			options.AutomaticRefreshEvents = new DataFetcherRefreshEvent[]
			{
				CreateRefreshEvent(CEGlobalState),
				CreateRefreshEvent(DeviceService),
			};

			return base.SetDataFetcherOptionsAsync(options);
		}

		/// <summary>
		/// Filters run in order on the queryable: status set, then name, UUID and IP. Each text
		/// filter is a substring match that ignores case under the current culture. For example,
		/// nameFilter "lob" keeps "Lobby-1" and "Global". Filters that are not set leave the query
		/// unchanged.
		/// </summary>
		IQueryable<ModelWrapper> ApplyFilter(IQueryable<ModelWrapper> filter)
		{
			var returnValue = filter;

			if (_deviceStatusFilterCopy != null)
			{
				returnValue = returnValue.Where(x => _deviceStatusFilterCopy.Contains(x.DeviceListModel.DeviceStatus));
			}

			if (returnValue != null && !string.IsNullOrEmpty(nameFilter))
			{
				returnValue = returnValue.Where(c => c.DeviceListModel.DeviceName.Contains(nameFilter, StringComparison.CurrentCultureIgnoreCase));
			}

			if (returnValue != null && !string.IsNullOrEmpty(uuidFilter))
			{
				returnValue = returnValue.Where(c => c.DeviceListModel.DeviceUUID.Contains(uuidFilter, StringComparison.CurrentCultureIgnoreCase));

			}

			if (returnValue != null && !string.IsNullOrEmpty(iPFilter))
			{
				returnValue = returnValue.Where(c => c.DeviceListModel.IPAddress.Contains(iPFilter, StringComparison.CurrentCultureIgnoreCase));
			}

			return returnValue ?? Enumerable.Empty<ModelWrapper>().AsQueryable();
		}

		/// <summary>
		/// Adds the status when its box is ticked and removes it otherwise. An empty list is turned
		/// back into null, so unticking the last box shows all statuses again instead of none.
		/// </summary>
		protected void OnStatusFilterChanged(DeviceStatusV2 x, bool isVisible)
		{
			var checkBoxChecked = _deviceStatusFilterCopy ?? new List<DeviceStatusV2>();

			if (isVisible == true && !checkBoxChecked.Contains(x))
			{
				checkBoxChecked.Add(x);
			}
			else
			{
				checkBoxChecked.Remove(x);
			}

			_deviceStatusFilterCopy = checkBoxChecked.Count > 0 ? checkBoxChecked : null;
		}

		/// <summary>
		/// A status counts as ticked only when a filter list exists and contains it. With no
		/// filter, all three boxes show unticked even though every status is listed.
		/// </summary>
		private bool StatusFilterCheck(DeviceStatusV2 x)
		{
			return _deviceStatusFilterCopy?.Contains(x) ?? false;
		}

		/// <summary>
		/// Sets the select-all box to ticked only when the selection count equals the full snapshot
		/// count, not the filtered count. With 3 devices and 3 selected it is ticked; with 2 of 3
		/// it is cleared.
		/// </summary>
		private void HandleSelectedItemsChanged(IEnumerable<ModelWrapper> newSelectedItems)
		{
			SelectedItems = newSelectedItems.ToList();
			var data = GetDataSnapshot();
			if (SelectedItems.Count() == data?.Count)
			{
				SelectAll = true;
			}
			else
			{
				SelectAll = false;
			}
		}

		/// <summary>
		/// Ticking select-all selects the whole snapshot, including rows hidden by the column
		/// filters. Clearing it, or the mixed state, empties the selection.
		/// </summary>
		private void HandleSelectAllChanged(bool? selectAll)
		{
			SelectAll = selectAll;
			if (selectAll == true)
			{
				var data = GetDataSnapshot();
				SelectedItems = data;
			}
			else
			{
				SelectedItems = Array.Empty<ModelWrapper>();
			}
		}

		/// <summary>
		/// Sequence numbers are fixed literals that the diff algorithm relies on. Each branch and
		/// helper uses its own range, so the same number is never reused for different content.
		/// </summary>
		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.OpenComponent<ZALNOTOR.UI.Components.Components.Tasks.DownloadHidden>(0);
			builder.AddComponentReferenceCapture(1, component => _downloadhiddencontrol = (ZALNOTOR.UI.Components.Components.Tasks.DownloadHidden)component);
			builder.CloseComponent();

			// Read on every render so a page-size change in the global state takes effect the next
			// time the grid draws.
			pagination.ItemsPerPage = CEGlobalState.ItemsPerPage;

			// A null snapshot means no data is available yet. In that case only a progress bar is
			// drawn after the toolbar, instead of the grid and paginator.
			var data = GetDataSnapshot()?.AsQueryable();

			if (ShowToolBar)
			{
				builder.OpenComponent<FluentToolbar>(2);
				builder.AddAttribute(3, "ChildContent", (RenderFragment)(toolbar => BuildToolbar(toolbar, data)));
				builder.CloseComponent();
			}

			if (data != null)
			{
				// The status flags are worked out once per render and captured by the column
				// lambdas. They drive both the Filtered marker on the Status header and the
				// checkbox values.
				var isCheckedOnline = StatusFilterCheck(DeviceStatusV2.Online);
				var isCheckedOffline = StatusFilterCheck(DeviceStatusV2.Offline);
				var isCheckedSM = StatusFilterCheck(DeviceStatusV2.ScheduledMaintenance);

				builder.OpenElement(50, "div");
				builder.AddAttribute(51, "class", "widegrid");
				builder.AddAttribute(52, "style", "width: 100%; overflow-x: scroll;");
				builder.OpenComponent<FluentDataGrid<ModelWrapper>>(53);
				builder.AddComponentParameter(54, "ItemKey", (Func<ModelWrapper, object>)(i => i.DeviceListModel.DeviceUUID));
				// The grid shows its loading state while either the data fetch or the layout load
				// is in progress.
				builder.AddComponentParameter(55, "Loading", IsLoading || columnLayoutManager.IsLoading);
				builder.AddComponentParameter(56, "Items", ApplyFilter(data));
				builder.AddComponentParameter(57, "Pagination", pagination);
				builder.AddComponentParameter(58, "Style", "min-width: 1200px; min-height: 150px;");
				builder.AddComponentParameter(59, "ResizableColumns", true);
				builder.AddAttribute(60, "ChildContent", (RenderFragment)(grid => BuildGridColumns(grid, isCheckedOnline, isCheckedOffline, isCheckedSM)));
				builder.AddComponentReferenceCapture(272, component => dataGrid = (FluentDataGrid<ModelWrapper>)component);
				builder.CloseComponent();
				builder.CloseElement();

				builder.OpenComponent<FluentPaginator>(274);
				builder.AddComponentParameter(275, "State", pagination);
				builder.CloseComponent();
				return;
			}

			builder.OpenComponent<FluentProgress>(276);
			builder.CloseComponent();
		}

		/// <summary>
		/// The buttons enable themselves from the current selection: Edit needs exactly one row,
		/// while Delete and Export need at least one. Each secured control carries a policy name,
		/// and the Update Devices link appears only when some device in the unfiltered snapshot
		/// reports an available update.
		/// </summary>
		void BuildToolbar(RenderTreeBuilder builder, IQueryable<ModelWrapper>? data)
		{
			builder.OpenComponent<FluentSecureButton>(4);
			builder.AddComponentParameter(5, "Policy", "Write access on device screens");
			builder.AddComponentParameter(6, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, EditDevice));
			builder.AddComponentParameter(7, "Disabled", SelectedItems.Count() != 1);
			builder.AddComponentParameter(8, "IconStart", new Size16.Edit());
			builder.AddAttribute(9, "ChildContent", (RenderFragment)(content => content.AddContent(10, "Edit Details")));
			builder.CloseComponent();

			builder.OpenComponent<FluentSecureAnchor>(12);
			builder.AddComponentParameter(13, "Policy", "Maintenance and Troubleshooting");
			builder.AddComponentParameter(14, "Href", EliteNavigationService.GetUriManualScan(null, null));
			builder.AddComponentParameter(15, "IconStart", new Size16.AddCircle());
			builder.AddAttribute(16, "ChildContent", (RenderFragment)(content => content.AddContent(17, "Add Elite PI")));
			builder.CloseComponent();

			builder.OpenComponent<FluentSecureButton>(19);
			builder.AddComponentParameter(20, "Policy", "Maintenance and Troubleshooting");
			builder.AddComponentParameter(21, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, DeleteDevice));
			builder.AddComponentParameter(22, "IconStart", new Size16.Delete());
			builder.AddComponentParameter(23, "Disabled", !SelectedItems.Any());
			builder.AddAttribute(24, "ChildContent", (RenderFragment)(content => content.AddContent(25, "Delete")));
			builder.CloseComponent();

			if (ShowAllVisible)
			{
				builder.OpenComponent<FluentSecureAnchor>(26);
				builder.AddComponentParameter(27, "Policy", "Read access for device screens");
				builder.AddComponentParameter(28, "IconStart", new Size16.Open());
				builder.AddComponentParameter(29, "Href", EliteNavigationService.GetAreaList("Displays"));
				builder.AddAttribute(30, "ChildContent", (RenderFragment)(content => content.AddContent(31, "Show All")));
				builder.CloseComponent();
			}

			builder.OpenComponent<FluentSecureButton>(32);
			builder.AddComponentParameter(33, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ButtonExportClick));
			builder.AddComponentParameter(34, "Disabled", !SelectedItems.Any());
			builder.AddComponentParameter(35, "IconStart", new Size20.SaveCopy());
			builder.AddAttribute(36, "ChildContent", (RenderFragment)(content => content.AddContent(37, "Export")));
			builder.CloseComponent();

			builder.OpenComponent<ButtonsAutomaticRefresh>(39);
			// Passes this component as the refresher that the automatic-refresh buttons control.
			builder.AddComponentParameter(40, "AutomaticRefreshers", new IAutomaticRefresh[] { this });
			builder.CloseComponent();

			builder.OpenComponent<FluentColumnLayoutSettingButton>(42);
			builder.AddComponentParameter(43, "ColumnLayoutManager", columnLayoutManager);
			builder.CloseComponent();

			if (data != null && data.Any(x => x.DeviceListModel.IsUpdateAvailable))
			{
				builder.OpenComponent<FluentSecureAnchor>(44);
				builder.AddComponentParameter(45, "Policy", "Maintenance and Troubleshooting");
				builder.AddComponentParameter(46, "IconStart", new Size16.ArrowUpExclamation());
				builder.AddComponentParameter(47, "Href", EliteNavigationService.GetUriUpdateHW());
				builder.AddAttribute(48, "ChildContent", (RenderFragment)(content => content.AddContent(49, "Update Devices")));
				builder.CloseComponent();
			}
		}

		/// <summary>
		/// The select column always comes first. The data columns then follow the layout manager's
		/// order, and hidden columns are skipped, as are all columns while the layout is still
		/// loading. Each case reserves a sequence range for its helper: BuildPropertyColumn uses
		/// sequence to sequence+4, so the Code column takes 132 to 136 and Resolution starts at
		/// 137. A column name with no case gets a placeholder column that shows N/A.
		/// </summary>
		void BuildGridColumns(RenderTreeBuilder builder, bool isCheckedOnline, bool isCheckedOffline, bool isCheckedSM)
		{
			builder.OpenComponent<SelectColumn<ModelWrapper>>(61);
			builder.AddComponentParameter(62, "SelectedItems", SelectedItems);
			builder.AddComponentParameter(63, "SelectedItemsChanged", EventCallback.Factory.Create<IEnumerable<ModelWrapper>>(this, HandleSelectedItemsChanged));
			builder.AddComponentParameter(64, "SelectAll", SelectAll);
			builder.AddComponentParameter(65, "SelectAllChanged", EventCallback.Factory.Create<bool?>(this, HandleSelectAllChanged));
			builder.AddComponentParameter(66, "SelectMode", DataGridSelectMode.Multiple);
			builder.CloseComponent();

			foreach (var column in columnLayoutManager.GetColumns())
			{
				if (columnLayoutManager.IsLoading || !column.Visible)
				{
					continue;
				}

				switch (column.ColumnName)
				{
					case "DeviceUUID":
						builder.OpenComponent<TemplateColumn<ModelWrapper>>(67);
						// The UUID cell links to the device's details page. The helper uses 74 to
						// 79, which is why the column options start at 80, and the search box uses
						// 81 to 91, so DeviceName starts at 92.
						builder.AddComponentParameter(68, "SortBy", SortMaker(x => x.DeviceListModel.DeviceUUID));
						builder.AddComponentParameter(69, "Filtered", !string.IsNullOrWhiteSpace(uuidFilter));
						builder.AddComponentParameter(70, "Sortable", true);
						builder.AddComponentParameter(71, "Tooltip", true);
						builder.AddComponentParameter(72, "Title", "UUID");
						builder.AddComponentParameter(73, "ChildContent", (RenderFragment<ModelWrapper>)(context => content =>
							BuildDetailsAnchor(content, 74, "Read access for device screens", "Displays", context.DeviceListModel.DeviceUUID, context.DeviceListModel.DeviceUUID)));
						builder.AddComponentParameter(80, "ColumnOptions", (RenderFragment)(options =>
							BuildSearchBox(options, 81, "UUID...", uuidFilter, HandleUUIDFilter, value => uuidFilter = value, () => uuidFilter)));
						builder.CloseComponent();
						break;

					case "DeviceName":
						builder.OpenComponent<TemplateColumn<ModelWrapper>>(92);
						builder.AddComponentParameter(93, "SortBy", SortMaker(x => x.DeviceListModel.DeviceName));
						builder.AddComponentParameter(94, "Filtered", !string.IsNullOrWhiteSpace(nameFilter));
						builder.AddComponentParameter(95, "Sortable", true);
						builder.AddComponentParameter(96, "Tooltip", true);
						builder.AddComponentParameter(97, "Title", "Name");
						builder.AddComponentParameter(98, "ChildContent", (RenderFragment<ModelWrapper>)(context => content =>
						{
							BuildDetailsAnchor(content, 99, "Read access for device screens", "Displays", context.DeviceListModel.DeviceUUID, context.DeviceListModel.DeviceName);

							// A device on an unsupported version gets a red icon; otherwise a
							// device with an update available gets a warning icon. BuildUpdateIcon
							// uses five numbers, so 105 to 109 and 110 to 114 do not overlap and
							// ColumnOptions follows at 115.
							if (context.DeviceListModel.IsUnsupportedVersion)
							{
								BuildUpdateIcon(content, 105, "Update is required", Color.Error);
							}
							else if (context.DeviceListModel.IsUpdateAvailable)
							{
								BuildUpdateIcon(content, 110, "Update is recommended", Color.Warning);
							}
						}));
						builder.AddComponentParameter(115, "ColumnOptions", (RenderFragment)(options =>
							BuildSearchBox(options, 116, "Device name...", nameFilter, HandleNameFilter, value => nameFilter = value, () => nameFilter)));
						builder.CloseComponent();
						break;

					case "SubscriptionUUID":
						builder.OpenComponent<ZALNOTOR.UI.Components.Components.Common.Property.PropertyColumnDeviceSubscription<ModelWrapper>>(127);
						builder.AddComponentParameter(128, "Sortable", true);
						builder.AddComponentParameter(129, "Title", "Subscription");
						// This column receives both the subscription source and the override UUID,
						// which is empty when no override exists.
						builder.AddComponentParameter(130, "SubscriptionSource", (Expression<Func<ModelWrapper, SubscriptionSourceObjectDTOV2>>)(c => c.DeviceListModel.SubscriptionSource));
						builder.AddComponentParameter(131, "Property", (Expression<Func<ModelWrapper, string>>)(c => c.DeviceListModel.SubscriptionUUID));
						builder.CloseComponent();
						break;

					case "DeviceCode":
						BuildPropertyColumn<PropertyColumn<ModelWrapper, string>, string>(builder, 132, c => c.DeviceListModel.DeviceCode, "Code");
						break;

					case "Resolution":
						BuildPropertyColumn<PropertyColumnResolutionWidthHeight<ModelWrapper>, ResolutionDTOV2>(builder, 137, c => c.DeviceListModel.Resolution, "Resolution");
						break;

					case "AspectRatio":
						BuildPropertyColumn<PropertyColumnResolutionAspectRatio<ModelWrapper>, ResolutionDTOV2>(builder, 142, c => c.DeviceListModel.Resolution, "AspectRatio");
						break;

					case "Orientation":
						BuildPropertyColumn<PropertyColumnResolutionOrientation<ModelWrapper>, ResolutionDTOV2>(builder, 147, c => c.DeviceListModel.Resolution, "Orientation");
						break;

					case "DeviceGroupName":
						builder.OpenComponent<TemplateColumn<ModelWrapper>>(152);
						builder.AddComponentParameter(153, "SortBy", SortMaker(x => x.DeviceListModel.DeviceGroupName));
						builder.AddComponentParameter(154, "Sortable", true);
						builder.AddComponentParameter(155, "Tooltip", true);
						builder.AddComponentParameter(156, "Title", "Group");
						builder.AddComponentParameter(157, "ChildContent", (RenderFragment<ModelWrapper>)(context => content =>
							BuildDetailsAnchor(content, 158, "Read access for device groups screens", "Groups", context.DeviceListModel.DeviceGroupUUID, context.DeviceListModel.DeviceGroupName)));
						builder.CloseComponent();
						break;

					case "DeviceStatus":
						builder.OpenComponent<TemplateColumn<ModelWrapper>>(164);
						builder.AddComponentParameter(165, "SortBy", SortMaker(x => x.DeviceListModel.DeviceStatus));
						builder.AddComponentParameter(166, "IsDefaultSortColumn", true);
						// The header shows as filtered when any of the three status boxes is
						// ticked.
						builder.AddComponentParameter(167, "Filtered", isCheckedOnline | isCheckedOffline | isCheckedSM);
						// Status is the default sort column, sorted descending when the grid first
						// opens.
						builder.AddComponentParameter(168, "InitialSortDirection", SortDirection.Descending);
						builder.AddComponentParameter(169, "Sortable", true);
						builder.AddComponentParameter(170, "Tooltip", true);
						builder.AddComponentParameter(171, "Title", "Status");
						builder.AddComponentParameter(172, "ChildContent", (RenderFragment<ModelWrapper>)(context => content =>
						{
							content.OpenComponent<ZALNOTOR.UI.Components.Components.Common.CEDeviceStatusLabel>(173);
							content.AddComponentParameter(174, "Value", context.DeviceListModel.DeviceStatus);
							content.CloseComponent();
						}));
						builder.AddComponentParameter(175, "ColumnOptions", (RenderFragment)(options =>
						{
							options.OpenElement(176, "div");
							// Each checkbox uses five numbers (177 to 181, 183 to 187, 189 to
							// 193), and the line breaks take the gaps at 182 and 188. The ticked
							// value comes from this render; toggling a box updates
							// _deviceStatusFilterCopy through OnStatusFilterChanged.
							BuildStatusCheckbox(options, 177, "Online", isCheckedOnline, DeviceStatusV2.Online, () => isCheckedOnline);
							options.AddMarkupContent(182, "<br>");
							BuildStatusCheckbox(options, 183, "Offline", isCheckedOffline, DeviceStatusV2.Offline, () => isCheckedOffline);
							options.AddMarkupContent(188, "<br>");
							BuildStatusCheckbox(options, 189, "Scheduled Maintenance", isCheckedSM, DeviceStatusV2.ScheduledMaintenance, () => isCheckedSM);
							options.CloseElement();
						}));
						builder.CloseComponent();
						break;

					case "TimeZone":
						builder.OpenComponent<TemplateColumn<ModelWrapper>>(194);
						// Time zones sort by their base UTC offset in seconds; the type argument
						// is given explicitly as long?. The cell shows the display name.
						builder.AddComponentParameter(195, "SortBy", SortMaker<long?>(x => x.DeviceListModel.TimeZone.BaseUtcOffsetSeconds));
						builder.AddComponentParameter(196, "InitialSortDirection", SortDirection.Descending);
						builder.AddComponentParameter(197, "Sortable", true);
						builder.AddComponentParameter(198, "Tooltip", true);
						builder.AddComponentParameter(199, "Title", "Time Zone");
						builder.AddComponentParameter(200, "ChildContent", (RenderFragment<ModelWrapper>)(context => content =>
						{
							content.OpenComponent<FluentLabel>(201);
							content.AddAttribute(202, "ChildContent", (RenderFragment)(label => label.AddContent(203, context.DeviceListModel.TimeZone.DisplayName)));
							content.CloseComponent();
						}));
						builder.CloseComponent();
						break;

					case "DeviceStatusSinceUTC":
						// The three date columns each use five numbers: 204, 209 and 214, which
						// leaves 219 for Tags.
						BuildDateTimeColumn(builder, 204, "Status Since", c => c.DeviceListModel.DeviceStatusSinceUTC);
						break;

					case "AddedUTC":
						BuildDateTimeColumn(builder, 209, "Added", c => c.DeviceListModel.AddedUTC);
						break;

					case "UpdatedUTC":
						BuildDateTimeColumn(builder, 214, "Updated", c => c.DeviceListModel.UpdatedUTC);
						break;

					case "DeviceTags":
						// Tags and Notes are plain text columns with no sorting, unlike the
						// columns built through BuildPropertyColumn.
						builder.OpenComponent<PropertyColumn<ModelWrapper, string>>(219);
						builder.AddComponentParameter(220, "Property", (Expression<Func<ModelWrapper, string>>)(c => c.DeviceListModel.DeviceTags));
						builder.AddComponentParameter(221, "Tooltip", true);
						builder.AddComponentParameter(222, "Title", "Tags");
						builder.CloseComponent();
						break;

					case "DeviceNotes":
						builder.OpenComponent<PropertyColumn<ModelWrapper, string>>(223);
						builder.AddComponentParameter(224, "Property", (Expression<Func<ModelWrapper, string>>)(c => c.DeviceListModel.DeviceNotes));
						builder.AddComponentParameter(225, "Tooltip", true);
						builder.AddComponentParameter(226, "Title", "Notes");
						builder.CloseComponent();
						break;

					case "IPAddress":
						builder.OpenComponent<PropertyColumnIPAddress<ModelWrapper>>(227);
						builder.AddComponentParameter(228, "Policy", "Read access for ENET screens");
						builder.AddComponentParameter(229, "Property", (Expression<Func<ModelWrapper, string>>)(x => x.DeviceListModel.IPAddress));
						// The IP column receives a policy name. Its search box uses 235 to 245, so
						// Remote Path starts at 246.
						builder.AddComponentParameter(230, "Filtered", !string.IsNullOrWhiteSpace(iPFilter));
						builder.AddComponentParameter(231, "Sortable", true);
						builder.AddComponentParameter(232, "Tooltip", true);
						builder.AddComponentParameter(233, "Title", "Device IP");
						builder.AddComponentParameter(234, "ColumnOptions", (RenderFragment)(options =>
							BuildSearchBox(options, 235, "IP Address...", iPFilter, HandleiPFilter, value => iPFilter = value, () => iPFilter)));
						builder.CloseComponent();
						break;

					case "ExecutablePath":
						BuildPropertyColumn<PropertyColumn<ModelWrapper, string>, string>(builder, 246, x => x.DeviceListModel.ExecutablePath, "Remote Path");
						break;

					case "ParamConfigFilename":
						BuildPropertyColumn<PropertyColumn<ModelWrapper, string>, string>(builder, 251, x => x.DeviceListModel.ParamConfigFilename, "Remote Config File");
						break;

					case "ProductVersion":
						BuildPropertyColumn<PropertyColumn<ModelWrapper, string>, string>(builder, 256, x => x.DeviceListModel.ProductVersion, "Remote Product Version");
						break;

					case "LastLocatorCode":
						BuildPropertyColumn<PropertyColumn<ModelWrapper, string>, string>(builder, 261, c => c.DeviceListModel.LastLocatorCode, "Last Locator Code");
						break;

					default:
						builder.OpenComponent<TemplateColumn<ModelWrapper>>(266);
						builder.AddComponentParameter(267, "HeaderCellAsButtonWithMenu", true);
						builder.AddComponentParameter(268, "Tooltip", true);
						builder.AddComponentParameter(269, "Title", column.ColumnName + " is N/A");
						// The title names the layout column so that an unknown name shows up in
						// the header.
						builder.AddComponentParameter(270, "ChildContent", (RenderFragment<ModelWrapper>)(context => content => content.AddMarkupContent(271, "<text>N/A</text>")));
						builder.CloseComponent();
						break;
				}
			}
		}

		/// <summary>
		/// Adds one generic column component with the property, sorting, tooltip and title. It uses
		/// sequence to sequence+4, and callers space their calls five numbers apart.
		/// </summary>
		static void BuildPropertyColumn<TColumn, TProp>(RenderTreeBuilder builder, int sequence, Expression<Func<ModelWrapper, TProp>> property, string title)
			where TColumn : IComponent
		{
			builder.OpenComponent<TColumn>(sequence);
			builder.AddComponentParameter(sequence + 1, "Property", property);
			builder.AddComponentParameter(sequence + 2, "Sortable", true);
			builder.AddComponentParameter(sequence + 3, "Tooltip", true);
			builder.AddComponentParameter(sequence + 4, "Title", title);
			builder.CloseComponent();
		}

		/// <summary>
		/// Same pattern as BuildPropertyColumn for UTC date columns, but the property parameter is
		/// written last. Callers pass non-nullable dates, which the lambda widens to DateTime?.
		/// </summary>
		static void BuildDateTimeColumn(RenderTreeBuilder builder, int sequence, string title, Expression<Func<ModelWrapper, DateTime?>> property)
		{
			builder.OpenComponent<PropertyColumnDateTimeUTC<ModelWrapper>>(sequence);
			builder.AddComponentParameter(sequence + 1, "Sortable", true);
			builder.AddComponentParameter(sequence + 2, "Tooltip", true);
			builder.AddComponentParameter(sequence + 3, "Title", title);
			builder.AddComponentParameter(sequence + 4, "Property", property);
			builder.CloseComponent();
		}

		/// <summary>
		/// Adds a secured hypertext link to the details page of the given area and id. It uses
		/// sequence to sequence+5, with the text at +5 inside the anchor's content.
		/// </summary>
		void BuildDetailsAnchor(RenderTreeBuilder builder, int sequence, string policy, string area, string uuid, string text)
		{
			builder.OpenComponent<FluentSecureAnchor>(sequence);
			builder.AddComponentParameter(sequence + 1, "Policy", policy);
			builder.AddComponentParameter(sequence + 2, "Href", EliteNavigationService.GetAreaDetails(area, uuid));
			builder.AddComponentParameter(sequence + 3, "Appearance", Appearance.Hypertext);
			builder.AddAttribute(sequence + 4, "ChildContent", (RenderFragment)(content => content.AddContent(sequence + 5, text)));
			builder.CloseComponent();
		}

		static void BuildUpdateIcon(RenderTreeBuilder builder, int sequence, string title, Color color)
		{
			builder.OpenElement(sequence, "span");
			builder.AddAttribute(sequence + 1, "title", title);
			builder.OpenComponent<FluentIcon<Size16.ArrowUpExclamation>>(sequence + 2);
			builder.AddComponentParameter(sequence + 3, "Value", new Size16.ArrowUpExclamation());
			builder.AddComponentParameter(sequence + 4, "Color", color);
			builder.CloseComponent();
			builder.CloseElement();
		}

		/// <summary>
		/// Adds a filter search box using sequence to sequence+10. The oninput handler writes the
		/// field on every keystroke, so the grid re-filters as the user types. ValueChanged writes
		/// the same field through setValue when the component reports a committed value, and
		/// ValueExpression names that field.
		/// </summary>
		void BuildSearchBox(RenderTreeBuilder builder, int sequence, string placeholder, string value, Action<ChangeEventArgs> onInput, Action<string> setValue, Expression<Func<string>> valueExpression)
		{
			builder.OpenElement(sequence, "div");
			builder.AddAttribute(sequence + 1, "class", "search-box");
			builder.OpenComponent<FluentSearch>(sequence + 2);
			builder.AddComponentParameter(sequence + 3, "Autofocus", true);
			builder.AddComponentParameter(sequence + 4, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, onInput));
			builder.AddComponentParameter(sequence + 5, "Placeholder", placeholder);
			builder.AddComponentParameter(sequence + 6, "Style", "width: 100%;");
			builder.AddComponentParameter(sequence + 7, "Label", "Filter");
			builder.AddComponentParameter(sequence + 8, "Value", value);
			builder.AddComponentParameter(sequence + 9, "ValueChanged", EventCallback.Factory.Create<string>(this, (string newValue) =>
			{
				setValue(newValue);
			}));
			builder.AddComponentParameter(sequence + 10, "ValueExpression", valueExpression);
			builder.CloseComponent();
			builder.CloseElement();
		}

		/// <summary>
		/// Adds one status checkbox using sequence to sequence+4. Its ticked state is the value
		/// captured at render, and each change is sent to OnStatusFilterChanged for the given
		/// status.
		/// </summary>
		void BuildStatusCheckbox(RenderTreeBuilder builder, int sequence, string label, bool isChecked, DeviceStatusV2 status, Expression<Func<bool>> valueExpression)
		{
			builder.OpenComponent<FluentCheckbox>(sequence);
			builder.AddComponentParameter(sequence + 1, "Label", label);
			builder.AddComponentParameter(sequence + 2, "Value", isChecked);
			builder.AddComponentParameter(sequence + 3, "ValueChanged", EventCallback.Factory.Create<bool>(this, (bool value) => OnStatusFilterChanged(status, value)));
			builder.AddComponentParameter(sequence + 4, "ValueExpression", valueExpression);
			builder.CloseComponent();
		}
	}
}
#pragma warning restore CS0108 // Member hides inherited member; missing new keyword
