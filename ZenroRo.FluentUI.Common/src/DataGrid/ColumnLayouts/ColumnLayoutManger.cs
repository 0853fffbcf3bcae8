/*
 * Holds a grid's column layout in memory, keyed by column name, and persists it under one storage
 * key. A factory seeds it through InitializeFrom or InitializeFromType. LoadStateAsync then merges
 * the stored layout over those seeded columns and ends the loading phase. Every change raises
 * SomethingChanged and passes through a 5000 ms throttle that leads to AutoSaveAsync. That
 * autosave writes nothing while IsLoading is still true, so seeding cannot overwrite a stored
 * layout before it has been read.
 */
using System.Collections.Concurrent;
using ZenroRo.Core.Tools.AsyncEvent;
using ZenroRo.Core.Tools.Throttling;
using Microsoft.Extensions.Logging;

namespace ZenroRo.FluentUI.Common.DataGrid.ColumnLayouts
{
    public class ColumnLayoutManger : IColumnLayoutManager
    {
        /// <summary>
        /// One entry per ColumnName; a second column with the same name replaces the first.
        /// </summary>
        private readonly ConcurrentDictionary<string, ColumnDTO> ColumnLayouts = new();
        /// <summary>
        /// Only LoadStateAsync sets this to false, and until then AutoSaveAsync skips saving.
        /// </summary>
        public bool IsLoading { get; private set; } = true;

        public event AsyncEventHandler? SomethingChanged;
        private readonly ThrottleV2 throttle;
        private readonly string key;
        private readonly ILogger<ColumnLayoutManger> logger;
        private readonly LocalStorage.Abstractions.ILocalStorageServiceV2 localStorageServiceV2;

        public ColumnLayoutManger(string key, LocalStorage.Abstractions.ILocalStorageServiceV2 localStorageServiceV2, ILogger<ColumnLayoutManger> logger)
        {
            this.key = key;
            this.localStorageServiceV2 = localStorageServiceV2;
            this.logger = logger;
            // Each change goes through this throttle, so AutoSaveAsync is triggered by ThrottleV2
            // instead of writing on every edit.
            this.throttle = new ThrottleV2(TimeSpan.FromMilliseconds(5000), async () => await AutoSaveAsync(CancellationToken.None), true);
        }

        public ColumnDTO[] GetColumns()
        {
            // Sorted by ColumnIndex with ties broken by name, so indexes 1, 1, 0 on B, A, C come
            // back as C, A, B.
            return [.. ColumnLayouts
                .Values
                .Select(x => x with { }) // return a copy to avoid it getting updated
                .OrderBy(x => x.ColumnIndex)
                .ThenBy(x => x.ColumnName)
                ];
        }

        public void UpsertColumnLayouts(ColumnDTO[] columnDTOs)
        {
            foreach (var columnDTO in columnDTOs)
            {
                // Stores the caller's object itself, so later edits to that DTO also change the
                // stored layout until it is replaced.
                ColumnLayouts.AddOrUpdate(columnDTO.ColumnName, key => columnDTO, (key, old) => columnDTO);
            }
            // Not awaited: the caller returns before handlers and the throttle finish, and their
            // failures do not reach it.
            _ = NotifyStateHasChanged();
        }

        private async Task NotifyStateHasChanged()
        {
            await SomethingChanged.InvokeAsync(this, EventArgs.Empty);
            await throttle.RaiseAsync(CancellationToken.None);
        }
        private async Task AutoSaveAsync(CancellationToken cancellationToken)
        {
            // Changes made while seeding or loading are not written to storage.
            if (IsLoading)
                return;

            await SaveStateAsync(cancellationToken);
        }

        public void UpdateColumnOrder(ColumnDTO[] columns)
        {
            // Pairs each column with its array position, which becomes its new ColumnIndex, so [B,
            // A] yields B = 0 and A = 1.
            foreach (var item in columns.Select(((column, index) => (column, index))))
            {
                item.column.ColumnIndex = item.index;
                ColumnLayouts.AddOrUpdate(item.column.ColumnName, key => item.column, (key, old) => item.column);
            }
            _ = NotifyStateHasChanged();
        }

        private ColumnDTO[] defaults = [];
        /// <summary>
        /// Renumbers the default columns by their stored order and upserts them; columns missing
        /// from defaults stay in the dictionary.
        /// </summary>
        public void ResetToDefault()
        { UpdateColumnOrder(defaults); _ = NotifyStateHasChanged(); }

        private async Task<ColumnDTO[]> LoadFromStorageAsync(CancellationToken cancellationToken)
        {
            try
            {
                // A missing entry (null) is treated the same as an empty stored layout.
                return await localStorageServiceV2.GetItemAsync<ColumnDTO[]>(key, cancellationToken) ?? [];
            }
            catch (Exception)
            {
                return [];
            }
        }

        private async Task SaveToStorageAsync(ColumnDTO[] columns, CancellationToken cancellationToken)
        {

            // Writes the current sorted snapshot from GetColumns under this manager's key.
            await localStorageServiceV2.SetItemAsync(key, GetColumns(), cancellationToken);

        }

        public async Task LoadStateAsync(CancellationToken cancellationToken)
        {
            List<ColumnDTO> columnDTOs;
            {
                var fromlocalstorage = await LoadFromStorageAsync(cancellationToken);
                columnDTOs = [];
                // Walks the seeded columns, so stored columns whose names are no longer seeded are
                // dropped.
                foreach (var item in GetColumns())
                {
                    try
                    {
                        // A stored entry wins over the seeded one; with seeded A, B and stored A,
                        // C the result is stored A plus seeded B.
                        var found = fromlocalstorage.Where(x => x.ColumnName == item.ColumnName).FirstOrDefault();
                        if (found != null)
                        {
                            columnDTOs.Add(found);
                            continue;
                        }
                        columnDTOs.Add(item);
                    }
                    catch (Exception exp)
                    {
                        logger.LogError(exp, "Error initializing column layout manager");
                        throw new ApplicationException("Error loading user state", exp);
                    }
                }
                // Cleared before the upsert so the change it raises is eligible for autosave.
                IsLoading = false;
                UpsertColumnLayouts(columnDTOs.ToArray());
                // True when any kept column is absent from storage, as B is in the example above;
                // the merged layout is then written at once.
                var diff = !columnDTOs.All(a => fromlocalstorage.Any(x => x.ColumnName == a.ColumnName));
                if (diff)
                {
                    try
                    {
                        await SaveToStorageAsync(columnDTOs.ToArray(), cancellationToken);
                    }
                    catch (TaskCanceledException) { }
                    catch (Exception exp)
                    {
                        logger.LogError(exp, "Error saving column layout manager");
                        throw new ApplicationException("Error saving user state", exp);
                    }

                }
            }
        }

        public void InitializeFrom(ColumnDTO[] columns)
        {
            // Both defaults and the dictionary get their own copies, so later edits to the
            // caller's array do not reach either.
            defaults = [.. columns.Select(x => x with { }).OrderBy(x => x.ColumnIndex)];
            var copy = columns.Select(x => x with { }).OrderBy(x => x.ColumnIndex).ToArray();
            ColumnLayouts.Clear();
            UpsertColumnLayouts(copy);
        }

        internal void InitializeFromType<T>(Func<ColumnDTO, ColumnDTO> columnLayoutFilterPredicate)
        {
            // Keeps properties that carry a ColumnOrderingAttribute not marked Excluded; the
            // display name falls back to the property name.
            var newColumns = ColumnOrderingAttribute
                       .GetColumnOrderingAttributes(typeof(T))
                       .Where(x => x.Item2 != null)
                       .Where(x => !x.Item2.Excluded)
                       .Select(item => new ColumnDTO
                       {
                           ColumnName = item.Item1.Name,
                           Visible = item.Item2.VisibleDefault,
                           ColumnIndex = item.Item2.Order,
                           FriendlyColumnName = item.Item2.ColumnName ?? item.Item1.Name,
                           ForceVisible = item.Item2.ForceVisible
                       });
            // The transformation runs before sorting, so it can change ColumnIndex and move a
            // column.
            var copy = newColumns
                       .Select(columnLayoutFilterPredicate)
                       .OrderBy(x => x.ColumnIndex)
                       .ToArray();
            // Renumbers to positions 0, 1, 2…, so Order values 2, 0.5 and 1 become indexes 2, 0
            // and 1.
            UpdateColumnOrder(copy);
            // Copied after renumbering, so ResetToDefault restores those positions.
            defaults = copy.Select(x => x with { }).ToArray();
        }
        public Task SaveStateAsync(CancellationToken cancellation)
        {
            // Writes immediately, whatever the loading state and the throttle.
            return SaveToStorageAsync(GetColumns(), cancellation);
        }
    }
}
