/*
 * Lists design collections for a data grid and lets the user filter, select, delete, export,
 * download and edit them. GetDataBackgroundAsync fetches the collections from the collection
 * service, maps each to a CollectionModel inside a ModelWrapper flagged IsNew and IsDraft, and
 * rebuilds SelectedItems so the selection carries across refreshes. FilterItems and FilterOGItems
 * then narrow that list into two views, driven by nameFilter, ListFilter and hideOlderVersions.
 * The column layout manager is created in OnInitialized, has its stored state loaded after the
 * first render, and triggers a rerender whenever it raises SomethingChanged. Changes on the
 * collection service, the global state or the layout manager trigger a new fetch.
 */
using ZenroRo.Core.Tools.Collections;
using ZenroRo.Core.Tools.Abstractions;
using ZenroRo.FluentUI.Common;
using ZenroRo.FluentUI.Common.DataGrid.ColumnLayouts;
using System.Linq.Expressions;
using Blazored.LocalStorage;
using ZenroRo.Core.Tools.AsyncEvent;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using Microsoft.FluentUI.AspNetCore.Components;
using ZALNOTOR.UI.Components.Components.Collections.Dialogs;
using ZALNOTOR.UI.Components.Components.Tasks;
using ZenroRo.Elite.TotalClient.Abstractions.NotificationV2;

namespace ZALNOTOR.UI.Components.Components.Collections
{
    public partial class CollectionsList
    {

        /// <summary>
        /// Passed to the factory once in OnInitialized, so changing it after initialization does
        /// not rebuild the layout manager.
        /// </summary>
        [Parameter]
        public string ColumnLayoutKey { get; set; } = "DisplayDeviceList";

        /// <summary>
        /// Passed to the layout manager factory together with the key; the default returns each
        /// column unchanged.
        /// </summary>
        [Parameter]
        public Func<ColumnDTO, ColumnDTO> ColumnLayoutTransformation { get; set; } = x => x;

        /// <summary>
        /// Assigned in OnInitialized and unsubscribed in Dispose, so Dispose relies on
        /// initialization having run.
        /// </summary>
        private IColumnLayoutManager columnLayoutManager = default!;

        /// <summary>
        /// Both selection columns are cleared after a delete so that no removed collection stays
        /// selected.
        /// </summary>
        private SelectColumn<ModelWrapper> selectColumn = default!;
        private SelectColumn<ModelWrapper> selectColumn2 = default!;

        [Inject]
        private IColumnLayoutManagerFactory columnLayoutManagerFactory { get; set; } = default!;

        [Inject]
        private IDesignCollectionServiceV2 CollectionService { get; set; } = default!;

        [Inject]
        private IEliteNavigationService NavigationService { get; set; } = default!;

        [Inject]
        private ILogger<CollectionsList> Logger { get; set; } = default!;

        [Inject]
        private IBrowserTimeProvider BrowserTimeProvider { get; set; } = default!;

        [Inject]
        private IToastService ToastService { get; set; } = default!;

        /// <summary>
        /// When set to Live, both filter methods keep only collections with at least one device.
        /// </summary>
        [Parameter]
        public CollectionStatusV2? ListFilter { get; set; }

        [Inject] 
        private INotificationServiceV2 notifications { get; set; } = default!;

        [Inject]
        private IDialogService DialogService { get; set; } = default!;
        [Inject] CEGlobalState CEGlobalState { get; set; } = default!;

        [Inject]
        private ICollectionEditDialogFactory CollectionEditDialogFactory { get; set; } = default!;

        /// <summary>
        /// Replaced on every fetch by the new wrappers whose UUIDs were selected before, so the
        /// selection survives a refresh.
        /// </summary>
        private IEnumerable<ModelWrapper> SelectedItems = Array.Empty<ModelWrapper>();

        private string nameFilter = string.Empty;

        /// <summary>
        /// Cleared at the start of each confirmed delete and then filled with one message per
        /// selected item.
        /// </summary>
        private readonly List<string> actionResults = new();

        /// <summary>
        /// Keeps items whose name contains nameFilter, ignoring case under the current culture, so
        /// an empty filter matches every name. While hideOlderVersions is true, an item stays only
        /// if it is a draft or in use. For example, a collection that is not a draft and has 0
        /// devices is hidden. The result is ordered by UUID.
        /// </summary>
        private IQueryable<ModelWrapper> FilterItems(IQueryable<ModelWrapper> data)
        {
            if (ListFilter == CollectionStatusV2.Live)
            {
                data = data.Where(x => (x.CollectionModel.DeviceUUIDsLength > 0));
            }
            var q = data
                .Where(x => x.CollectionModel.DesignCollectionName.Contains(nameFilter, StringComparison.CurrentCultureIgnoreCase))
                .Where(x => !hideOlderVersions || x.IsDraft || x.CollectionModel.DeviceUUIDsLength > 0)
                .OrderBy(x => x.CollectionModel.DesignCollectionUUID);
            return q.AsQueryable();
        }
        /// <summary>
        /// Keeps only collections with a null or empty base-collection UUID, applying the same Live
        /// and name filters; hideOlderVersions has no effect here.
        /// </summary>
        private IQueryable<ModelWrapper> FilterOGItems(IQueryable<ModelWrapper> data)
        {
            if (ListFilter == CollectionStatusV2.Live)
            {
                data = data.Where(x => (x.CollectionModel.DeviceUUIDsLength > 0));
            }
            var m = data
                .Where(x => x.CollectionModel.DesignCollectionName.Contains(nameFilter, StringComparison.CurrentCultureIgnoreCase))
                .Where(x => string.IsNullOrEmpty(x.CollectionModel.DesignCollectionBasedOnCollectionUUID))
                .OrderBy(x => x.CollectionModel.DesignCollectionUUID);
            return m.AsQueryable();
        }


        

        protected override void OnInitialized()
        {
            // The manager is keyed by ColumnLayoutKey, and the subscription made here is removed
            // again in Dispose.
            columnLayoutManager = columnLayoutManagerFactory.Create<CollectionModel>(ColumnLayoutKey, ColumnLayoutTransformation);
            columnLayoutManager.SomethingChanged += ColumnLayoutManager_SomethingChanged;
            base.OnInitialized();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // necessary because changes to the collections will not trigger a rerender.
            if (firstRender)
            {
                // The layout state is loaded with the component's lifetime token, so leaving the
                // page cancels the load; the StateHasChanged call afterwards displays the loaded
                // layout.
                await columnLayoutManager.LoadStateAsync(LifetimeCancellationToken);
                await InvokeAsync(StateHasChanged);
            }
            await base.OnAfterRenderAsync(firstRender);
        }

        private Task ColumnLayoutManager_SomethingChanged(object sender, EventArgs eventArgs)
        {
            // The handler returns the InvokeAsync task, so StateHasChanged runs on the renderer's
            // context and the event can await it.
            return InvokeAsync(StateHasChanged);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Detaching the handler stops the layout manager from calling back into a disposed
                // component.
                columnLayoutManager.SomethingChanged -= ColumnLayoutManager_SomethingChanged;
            }
            base.Dispose(disposing);
        }

        private async Task DeleteCollectionsAsync(MouseEventArgs mouseEventArgs)
        {
            var dialog_parameters = new DialogParameters
            {
                Title = "Confirmation",
                PrimaryAction = "OK",
                SecondaryAction = "Cancel",
                TrapFocus = true,
                Modal = true,
                PreventScroll = true
            };

            // If the user cancels, the method returns before anything is cleared or removed.
            var dialog = await DialogService.ShowDialogAsync<ConfirmDialog>(new ConfirmModel("Are you sure you want to delete this design?"), dialog_parameters);
            var result = await dialog.Result;

            if (result.Cancelled)
            {
                return;
            }

            actionResults.Clear();

            // Splits the selection by device count, so each selected item falls into exactly one
            // group. For example, selecting A with 0 devices and B with 2 devices removes only A,
            // then reports "Deleted A" and "Could not delete B: Design in use".
            var itemstodelete = SelectedItems.Where(x => x.CollectionModel.DeviceUUIDsLength <= 0).ToArray();
            var collectionsInUse = SelectedItems.Where(x => x.CollectionModel.DeviceUUIDsLength > 0).ToArray();

            await CollectionService.RemoveDesignCollectionsAsync(
                itemstodelete.Select(x => x.CollectionModel.DesignCollectionUUID)
                .ToArray(),
                CancellationToken.None);

            selectColumn.ClearSelection();
            selectColumn2.ClearSelection();

            actionResults.AddRange(itemstodelete.Select(x => $"Deleted {x.CollectionModel.DesignCollectionName}"));
            actionResults.AddRange(collectionsInUse.Select(x => $"Could not delete {x.CollectionModel.DesignCollectionName}: Design in use"));

            ManualRefreshDataAsync();
        }

        private void HandleCollectionNameFilter(ChangeEventArgs args)
        {
            // Only string values update the filter; any other value leaves the current filter in
            // place.
            if (args.Value is string val)
            {
                nameFilter = val;
            }
        }

        private bool hideOlderVersions = true;

        /// <summary>
        /// Flips hideOlderVersions, which FilterItems reads when the view rerenders.
        /// </summary>
        public async Task ToggleRecentCollectionsVisibility(MouseEventArgs args)
        {
            if(!hideOlderVersions)
            {
                hideOlderVersions = true;
            }
            else
            {
                hideOlderVersions = false;
            }
            await InvokeAsync(StateHasChanged);
        }

        private void HandleClear()
        {
            // Turns a whitespace-only filter into an empty one; a filter that has text is left
            // unchanged.
            if(string.IsNullOrWhiteSpace(nameFilter))
            {
                nameFilter = string.Empty;
            }
        }

        private DownloadHidden _downloadhiddencontrol { get; set; }

        public Task ButtonExportClick(MouseEventArgs mouseEventArgs)
        {
            // Exports the selected wrappers as JSON under the name "Collections".
            return _downloadhiddencontrol.DownloadObjectAsJson(SelectedItems, "Collections");
        }

        private int? progressPercent = null;
        private string progressTitle = "";

        /// <summary>
        /// Each of the two pagination states shows 150 rows per page.
        /// </summary>
        private readonly PaginationState pagination = new PaginationState() { ItemsPerPage = 150 };
        private readonly PaginationState pagination2 = new PaginationState() { ItemsPerPage = 150 };

        public async Task DownloadDesignAsync(MouseEventArgs mouseEventArgs)
        {
            isTaskInProgress = true;
            // Takes the UUID and name pairs first, so a refresh that replaces SelectedItems during
            // the loop does not change which files are downloaded.
            var names = SelectedItems.Select(x => Tuple.Create(x.CollectionModel.DesignCollectionUUID, x.CollectionModel.DesignCollectionName)).ToArray();

            // Downloads one at a time, saving each collection as its own zip named after the
            // collection.
            foreach (var i in names)
            {
                var x = await CollectionService.DownloadDesignCollectionAsZipAsync(i.Item1, CancellationToken.None);
                await _downloadhiddencontrol.Download(x.Stream, i.Item2 + ".zip");
            }
            isTaskInProgress = false;
        }

        private readonly GridSort<ModelWrapper> sortByUUID = GridSort<ModelWrapper>.ByAscending(c => c.CollectionModel.DesignCollectionUUID);
        private readonly GridSort<ModelWrapper> sortByReadonly = GridSort<ModelWrapper>.ByAscending(c => c.CollectionModel.DesignCollectionReadonly);
        private readonly GridSort<ModelWrapper> sortByName = GridSort<ModelWrapper>.ByAscending(c => c.CollectionModel.DesignCollectionName);
        /// <summary>
        /// Sorts by pixel area, then width, then height. For example, 1920x1080 and 1080x1920 have
        /// the same area (2073600), so width decides and 1080x1920 comes first.
        /// </summary>
        private readonly GridSort<ModelWrapper> sortByResolution = GridSort<ModelWrapper>.ByAscending(c => c.CollectionModel.Resolution.Width * c.CollectionModel.Resolution.Height)
            .ThenAscending(c => c.CollectionModel.Resolution.Width)
            .ThenAscending(c => c.CollectionModel.Resolution.Height);
        /// <summary>
        /// A zero height gives a key of 0 instead of dividing by zero; ties are broken by width and
        /// then height.
        /// </summary>
        private readonly GridSort<ModelWrapper> sortByAspectRatio = GridSort<ModelWrapper>.ByAscending(c => c.CollectionModel.Resolution.Height != 0 ? c.CollectionModel.Resolution.Width / c.CollectionModel.Resolution.Height : 0)
            .ThenAscending(c => c.CollectionModel.Resolution.Width)
            .ThenAscending(c => c.CollectionModel.Resolution.Height);
        private readonly GridSort<ModelWrapper> sortByUpdatedDate = GridSort<ModelWrapper>.ByAscending(c => c.CollectionModel.UpdatedUTC);

        protected override Task<DataFetcherOptions> SetDataFetcherOptionsAsync(DataFetcherOptions options)
        {
            // Until the first fetch finishes, the grid receives an empty list.
            options.DefaultValue = new ValueList<ModelWrapper>();
            options.AutomaticRefreshEvents = new[]
            {
                CreateRefreshEvent(CollectionService),
                CreateRefreshEvent(CEGlobalState),
                CreateRefreshEvent(columnLayoutManager), 
            };
            return base.SetDataFetcherOptionsAsync(options);
        }

        [Parameter]
        public string[]? DesignCollectionUUIDFilter { get; set; } = null;

        protected override async Task<ValueList<ModelWrapper>> GetDataBackgroundAsync(CancellationToken cancellationToken)
        {
            // The selected UUIDs are captured before the fetch, because the wrappers are rebuilt
            // and only the UUIDs can match old items to new ones.
            var map = SelectedItems.Select(x => x.CollectionModel.DesignCollectionUUID).ToHashSet();
            var rawCollections = await CollectionService.GetDesignCollectionsAsync(CancellationToken.None);
            var collections = rawCollections.Select(x => new CollectionModel
            {
                DesignCollectionUUID = x.DesignCollectionUUID,
                DesignCollectionName = x.DesignCollectionName,
                DesignCollectionCode = x.DesignCollectionCode,
                UpdatedUTC = x.UpdatedUTC,
                DeviceUUIDsLength = x.DeviceUUIDs.Count,
                DeviceScreenShotUUIDsLength = x.DeviceScreenShotUUIDs.Count,
                Resolution = x.DesignCollectionResolution,
                Orientation = x.DesignCollectionResolution,
                AspectRatio = x.DesignCollectionResolution,
                DesignCollectionReadonly = x.DesignCollectionReadonly,
                DesignCollectionBasedOnCollectionUUID = x.DesignCollectionBasedOnCollectionUUID,
                DesignCollectionNotes = x.DesignCollectionNotes
            }).ToArray();

            if (previouslyExistingUUIDs == null)
            {
                // Set only on the first fetch, so any UUID that appears later is flagged IsNew for
                // the rest of the component's life.
                previouslyExistingUUIDs = new HashSet<string>(rawCollections.Select(x => x.DesignCollectionUUID));
            }

            // Holds every UUID that some collection names as its base. A collection is a draft
            // when no other collection is based on it; for example, if B is based on A, then A is
            // not a draft and B is.
            var newHashSet = rawCollections.Select(x => x.DesignCollectionBasedOnCollectionUUID).ToHashSet();
            var ls = collections.Select(cm => new ModelWrapper(cm)
            {
                IsNew = !previouslyExistingUUIDs.Contains(cm.DesignCollectionUUID),
                IsDraft = !newHashSet.Contains(cm.DesignCollectionUUID),
            }).ToList();

            if (DesignCollectionUUIDFilter != null)
            {
                // A non-null filter keeps only the listed UUIDs, so an empty array gives an empty
                // list.
                ls = ls.Where(x => DesignCollectionUUIDFilter.Contains(x.CollectionModel.DesignCollectionUUID)).ToList();
            }

            // Previously selected collections that no longer exist drop out of the selection here.
            SelectedItems = ls.Where(x => map.Contains(x.CollectionModel.DesignCollectionUUID)).ToList();

            return ls;
        }

        private bool DisableEditButton()
        {
            // Editing is enabled only when exactly one item is selected and that item is not
            // read-only.
            if (!SelectedItems.Any() || SelectedItems.Count() > 1)
            {
                return true;
            }
            return SelectedItems.FirstOrDefault()?.CollectionModel.DesignCollectionReadonly ?? false;
        }

        protected async Task EditCollectionDetailsAsync()
        {
            var item = SelectedItems.FirstOrDefault();
            // Throws when nothing is selected; DisableEditButton prevents that case from the UI.
            ArgumentNullException.ThrowIfNull(item);
            var model = item.CollectionModel;
            // Missing notes are passed as an empty string.
            var details = new CollectionDetailDTO(model.DesignCollectionUUID, model.DesignCollectionName, model.DesignCollectionNotes ?? string.Empty, model.DesignCollectionCode);
            await CollectionEditDialogFactory.OpenEditDialogAsync(details, CancellationToken.None);
        }

        private string GetLockIconToolTip(CollectionModel collectionModel)
        {
            // The checks run in order, so a collection that is in use gets the in-use text even if
            // its code equals the service's initial value.
            if (collectionModel.DeviceUUIDsLength > 0)
            {
                return "Design in use by an Elite PI";
            }
            if (collectionModel.DesignCollectionCode == CollectionService.DesignCollectionCodeInitialValue)
            {
                return "Design is the Original Graphic";
            }
            return "Design was previously in use by an Elite PI";
        }

        /// <summary>
        /// Stays null until the first fetch fills it in GetDataBackgroundAsync.
        /// </summary>
        private HashSet<string>? previouslyExistingUUIDs = null;

        /// <summary>
        /// IsNew and IsDraft are computed fresh by GetDataBackgroundAsync on each fetch.
        /// </summary>
        public record ModelWrapper(CollectionModel CollectionModel)
        {
            public bool IsNew { get; set; }
            public bool IsDraft { get; set; }

            public ValueList<ColumnDTO>? ColumnLayouts { get; set; }
        }

        /// <summary>
        /// Set to true for the whole loop in DownloadDesignAsync and back to false when the loop
        /// completes.
        /// </summary>
        private bool isTaskInProgress = false;
    }
}
