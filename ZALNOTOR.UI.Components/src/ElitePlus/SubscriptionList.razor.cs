/*
 * Shows subscriptions in a paged, sortable grid with a case-insensitive name filter, an optional
 * "has devices" filter, and actions to add, edit, delete and export the selected rows as JSON.
 * GetDataBackgroundAsync loads every subscription, maps each to a SubscriptionListModel, and wraps
 * it in a ModelWrapper whose IsNew flag is set against the UUIDs seen on the first fetch. It then
 * points SelectedItems at the fresh wrappers for the same UUIDs. FilteredItems filters the current
 * data snapshot on each read. The column layout manager is created in OnInitializedAsync, loaded
 * after the first render, redraws the grid when it changes, and is unsubscribed on dispose, so
 * initialization must run before those steps.
 */
using ZALNOTOR.UI.Components.Components.Common;
using ZALNOTOR.UI.Components.Components.ElitePlus.Dialogs;
using ZALNOTOR.UI.Components.Components.Tasks;
using ZenroRo.Core.Tools;
using ZenroRo.Core.Tools.AsyncEvent;
using ZenroRo.Core.Tools.Collections;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using ZenroRo.Elite.TotalClient.Abstractions.SubscriptionsV2;
using ZenroRo.Elite.TotalClient.Abstractions;
using ZenroRo.FluentUI.Common.DataGrid.ColumnLayouts;
using ZenroRo.FluentUI.Common;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components;
using Microsoft.FluentUI.AspNetCore.Components;
using Microsoft.FluentUI.AspNetCore.Components;
using Microsoft.JSInterop;
using System.Collections.Immutable;
using ZenroRo.ElitePI.DesignerV2.Abstractions;
using ZenroRo.Web.Tools.Paint;
using Microsoft.AspNetCore.Authorization;
using Microsoft.FluentUI.AspNetCore.Components;
using System.Linq.Expressions;
using System.Text.Json;
using System.Timers;

namespace ZALNOTOR.UI.Components.Components.ElitePlus
{
    public partial class SubscriptionList : DataFetcherComponent<ValueList<SubscriptionList.ModelWrapper>>
    {
        /// <summary>
        /// Assigned in OnInitializedAsync. OnAfterRenderAsync and Dispose dereference it, so both
        /// rely on initialization having already run.
        /// </summary>
        private IColumnLayoutManager columnLayoutManager = default!;

        private SelectColumn<ModelWrapper>? selectColumn;

        /// <summary>
        /// Matched as a case-insensitive substring of each name. The initial empty string matches
        /// every name, so the list starts unfiltered.
        /// </summary>
        private string nameFilter = string.Empty;

        public record ModelWrapper(SubscriptionListModel SubscriptionListModel)
        {
            public bool IsNew { get; init; } = false;
        }

        [Inject]
        private ISubscriptionServiceV2 SubscriptionService { get; set; } = default!;

        [Inject]
        private IDialogService DialogService { get; set; } = default!;

        [Inject]
        private CEGlobalState CEGlobalState { get; set; } = default!;

        [Inject]
        private IEliteNavigationService NavigationService { get; set; } = default!;


        [Inject]
        private IColumnLayoutManagerFactory ColumnLayoutManagerFactory { get; set; } = default!;

        [Inject]
        private ISubscriptionDialogFactory SubscriptionDialogFactory { get; set; } = default!;

        [Parameter]
        public bool? FilterActive { get; set; }

        /// <summary>
        /// Non-null copy of FilterActive, refreshed on every parameter set. A null parameter
        /// becomes false, which turns the device-count filter off.
        /// </summary>
        private bool _filterActiveCopy = false;

        /// <summary>
        /// Rows that delete, edit and export act on. Each fetch swaps these for the new wrappers
        /// with the same UUIDs, so the actions never use stale rows.
        /// </summary>
        private IEnumerable<ModelWrapper> SelectedItems = [];

        private readonly PaginationState pagination = new() { ItemsPerPage = 150 };

        private readonly GridSort<ModelWrapper> sortByUUID = GridSort<ModelWrapper>.ByAscending(c => c.SubscriptionListModel.SubscriptionUUID);


        private readonly GridSort<ModelWrapper> sortByName = GridSort<ModelWrapper>.ByAscending(c => c.SubscriptionListModel.SubscriptionName);

        private readonly GridSort<ModelWrapper> sortByCreatedUTC = GridSort<ModelWrapper>.ByAscending(c => c.SubscriptionListModel.AddedUTC);

        private readonly GridSort<ModelWrapper> sortByUpdatedUTC = GridSort<ModelWrapper>.ByAscending(c => c.SubscriptionListModel.UpdatedUTC);

        [Parameter]
        public string ColumnLayoutKey { get; set; } = nameof(SubscriptionList);

        [Parameter]
        public Func<ColumnDTO, ColumnDTO> ColumnLayoutTransformation { get; set; } = x => x;

        /// <summary>
        /// Worked example: with nameFilter "ab" and the active filter on, a subscription "Lab" with
        /// DeviceCount 0 is dropped, and the same one with DeviceCount 2 is kept.
        /// </summary>
        private IQueryable<ModelWrapper> FilteredItems =>
            GetDataSnapshot()
            .Where(x => x.SubscriptionListModel.SubscriptionName.Contains(nameFilter, StringComparison.CurrentCultureIgnoreCase))
            .Where(x => _filterActiveCopy ? x.SubscriptionListModel.DeviceCount > 0 : true)
            .AsQueryable<ModelWrapper>();

        protected override void OnParametersSet()
        {
            _filterActiveCopy = FilterActive.GetValueOrDefault();
            base.OnParametersSet();
        }

        protected override async Task OnInitializedAsync()
        {
            // The subscription makes any layout change redraw the component, and Dispose removes
            // it again.
            columnLayoutManager = ColumnLayoutManagerFactory.Create<SubscriptionListModel>(ColumnLayoutKey, ColumnLayoutTransformation);
            columnLayoutManager.SomethingChanged += ColumnLayoutManager_SomethingChanged;

            await base.OnInitializedAsync();
        }

        /// <summary>
        /// InvokeAsync runs StateHasChanged on the renderer's synchronization context, whatever
        /// thread raised the event.
        /// </summary>
        private Task ColumnLayoutManager_SomethingChanged(object? sender, EventArgs eventArgs)
            => InvokeAsync(StateHasChanged);

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                columnLayoutManager.SomethingChanged -= ColumnLayoutManager_SomethingChanged;
            }

            base.Dispose(disposing);
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // The layout loads only after the first render, and the extra StateHasChanged
                // redraws the grid with the loaded columns.
                await columnLayoutManager.LoadStateAsync(LifetimeCancellationToken);
                await InvokeAsync(StateHasChanged);
            }

            await base.OnAfterRenderAsync(firstRender);
        }

        private void HandleNameFilter(ChangeEventArgs args)
        {
            // Values that are not strings are ignored, so the previous filter stays in place.
            if (args.Value is string stringValue)
            {
                nameFilter = stringValue;
            }
        }

        private async Task AddNewCustomer(EventArgs e)
        {
            var result = await SubscriptionDialogFactory.OpenAddDialogAsync(CancellationToken.None);

            // A subscription is created only when the dialog returns data and was not cancelled,
            // but the refresh below runs in either case.
            if (result.Data != null && !result.Cancelled)
            {
                var savedItem = result.Data;

                // The callback fills the subscription object it receives with the dialog's values,
                // field by field.
                await SubscriptionService.CreateSubscriptionAsync(subscription =>
                {
                    subscription.SubscriptionName = savedItem.SubscriptionName;
                    subscription.SubscriptionCode = savedItem.SubscriptionCode;
                    subscription.SubscriptionAccessToken = savedItem.SubscriptionAccessToken;
                    subscription.SubscriptionNotes = savedItem.SubscriptionNotes;
                    subscription.SubscriptionIsDefault = savedItem.SubscriptionIsDefault;
                    subscription.SubscriptionIsDisabled = savedItem.SubscriptionIsDisabled;
                    subscription.SubscriptionFeatures = savedItem.SubscriptionFeatures;
                    subscription.NewsFeedType = savedItem.NewsFeedType;

                }, CancellationToken.None);
            }

            ManualRefreshDataAsync();
        }
        

        private async Task DeleteSubscriptionAsync(MouseEventArgs mouseEventArgs)
        {

            var dialogParameters = new DialogParameters()
            {
                Title = "Confirmation",
                PrimaryAction = "OK",
                SecondaryAction = "Cancel",
                TrapFocus = true,
                Modal = true,
                PreventScroll = true

            };

            
            // A single confirmation covers the whole selection, and the message wording allows for
            // one or many subscriptions.
            var dialog = await DialogService.ShowDialogAsync<ConfirmDialog>(new ConfirmModel("Are you sure you want to delete this subscription(s)?"), dialogParameters);
            var result = await dialog.Result;

            if (!result.Cancelled)
            {
                // All selected UUIDs go in one call. With nothing selected, an empty array is
                // passed.
                await SubscriptionService.RemoveSubscriptionsAsync(SelectedItems.Select(x => x.SubscriptionListModel.SubscriptionUUID).ToArray(), CancellationToken.None);
                ManualRefreshDataAsync();
            }
        }

        private async Task EditSubscriptionAsync(MouseEventArgs mouseEventArgs)
        {
            // Only the first selected item is edited. With an empty selection the UUID is empty
            // and no dialog opens.
            var selectedUUID = SelectedItems.FirstOrDefault()?.SubscriptionListModel.SubscriptionUUID ?? string.Empty;

            if (!string.IsNullOrEmpty(selectedUUID))
            {
                // The two callbacks supplied by ForegroundUpdateWithAutoRefreshHandledAsync are
                // handed to the edit dialog, together with the services it needs to load and save
                // the subscription.
                await ForegroundUpdateWithAutoRefreshHandledAsync(
                    (beforeupdatefunc, afterupdatefunc)
                    => CustomerUpsertDialog.ShowDialogEditAsync(
                        selectedUUID,
                        DialogService,
                        SubscriptionService,
                        SubscriptionDialogFactory,
                        beforeupdatefunc,
                        afterupdatefunc,
                        CancellationToken.None),
                    CancellationToken.None);
            }
        }

        /// <summary>
        /// Dereferenced with ! in ButtonExportClick, so export assumes the hidden download control
        /// already exists when the button is clicked.
        /// </summary>
        private Tasks.DownloadHidden? downloadHiddenControls;

        private Task ButtonExportClick(MouseEventArgs mouseEventArgs)
        {
            // Exports the ModelWrapper objects of the selection, not the bare models.
            return downloadHiddenControls!.DownloadObjectAsJson(SelectedItems, "subscriptions");
        }

        protected override Task<DataFetcherOptions> SetDataFetcherOptionsAsync(DataFetcherOptions options)
        {
            // The empty default gives the grid a list to show before the first fetch finishes.
            options.DefaultValue = [];

            // Data is fetched again whenever the subscription service or the global state raises
            // its refresh event.
            options.AutomaticRefreshEvents =
            [
                CreateRefreshEvent(SubscriptionService),
                CreateRefreshEvent(CEGlobalState)
            ];

            return base.SetDataFetcherOptionsAsync(options);
        }

        /// <summary>
        /// Filled on the first fetch and never reset. For example, if the first fetch sees A and B
        /// and a later one sees A, B and C, only C gets IsNew true. On the first fetch every row is
        /// false.
        /// </summary>
        private HashSet<string>? previouslyExistingUUIDs = null;

        protected override async Task<ValueList<ModelWrapper>> GetDataBackgroundAsync(CancellationToken cancellationToken)
        {
            // The selected UUIDs are captured before the await, so the selection as it stood when
            // the fetch began is the one restored.
            var selectedItemsMap = SelectedItems.Select(x => x.SubscriptionListModel.SubscriptionUUID).ToHashSet();
            var all = await SubscriptionService.GetSubscriptionsAsync(CancellationToken.None);

            previouslyExistingUUIDs ??= all.Select(x => x.SubscriptionUUID).ToHashSet();

            // Device and device group collections are reduced to counts, and ToArray fixes the
            // mapped models before they are wrapped.
            var valuelist = all.Select(x => new SubscriptionListModel()
            {
                SubscriptionUUID = x.SubscriptionUUID,
                SubscriptionName = x.SubscriptionName,
                SubscriptionCode = x.SubscriptionCode,
                AddedUTC = x.AddedUTC,
                UpdatedUTC = x.UpdatedUTC,
                DeviceCount = x.Devices.Count,
                DeviceGroupCount = x.DeviceGroups.Count,
                SubscriptionIsDefault = x.SubscriptionIsDefault,
                SubscriptionIsDisabled = x.SubscriptionIsDisabled,
            })
            .ToArray()
            .Select(x => new ModelWrapper(x) { IsNew = !previouslyExistingUUIDs.Contains(x.SubscriptionUUID) })
            .ToList();

            // Selected items whose UUIDs no longer exist drop out of the selection.
            SelectedItems = valuelist
                .Where(x => selectedItemsMap.Contains(x.SubscriptionListModel.SubscriptionUUID))
                .ToList();

            // The collection expression copies the wrappers into the ValueList that the base class
            // stores.
            return [..valuelist];
        }
    }
}
