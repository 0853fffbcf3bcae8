/*
 * Stores network range records through a new EF Core DeviceModelContext for each call, and
 * publishes change notifications. Create, update and remove each save their work and, when the
 * save reports written rows, raise changes on a throttled async event handler. That handler is
 * given a one-second interval and a combiner that flattens the pending arrays into one. The
 * constructor subscribes the service to its own throttled event and forwards each delivered batch
 * as a parameterless SomethingChanged event. ApplyUpdateFunction lets callers set fields on the
 * tracked entity before it is saved.
 */
using ZenroRo.Core.Tools.AsyncEvent;
using ZenroRo.Core.Tools.AsyncEventWithThrottle;
using ZenroRo.Core.Tools.Collections;
using ZenroRo.Elite.TotalClient.Abstractions.CommonV2;
using ZenroRo.Elite.TotalClient.Abstractions.Networks;
using ZenroRo.Elite.TotalClient.DAL.DeviceModel;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace ZenroRo.Elite.TotalClient.NetworksV2
{
    internal class NetworkRangeServiceV2 : INetworkRangeServiceV2,
        ISimpleRefreshEvent,
        INetworkRangeEventPublisherServiceV2,
        IDisposable
    {
        bool disposedValue;
        /// <summary>
        /// Subscriptions are passed through to the throttled handler, so subscribers receive the
        /// batches it delivers rather than each individual raise.
        /// </summary>
        public event AsyncEventHandler<NetworkRangeChangedEventArgDTO[]> NetworkRangesChanged
        {
            add
            {
                this.asyncEventHandlerNetworkRangeChanged.Event += value;
            }
            remove
            {
                this.asyncEventHandlerNetworkRangeChanged.Event -= value;
            }
        }

        private readonly AsyncEventHandlerWithThrottle<NetworkRangeChangedEventArgDTO[], NetworkRangeChangedEventArgDTO[]> asyncEventHandlerNetworkRangeChanged;
        private readonly IServiceProvider serviceProvider;
        private readonly ILogger logger;
        private readonly IDbContextFactory<DeviceModelContext> dbFactory;

        public NetworkRangeServiceV2(ILogger<NetworkRangeServiceV2> logger, IServiceProvider serviceProvider)
        {
            this.serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
            this.logger = logger;
            this.dbFactory = serviceProvider.GetRequiredService<IDbContextFactory<DeviceModelContext>>();
            // The combiner receives the pending raised arrays and SelectMany concatenates them in
            // order: raises of [A] and then [B, C] combine into [A, B, C].
            asyncEventHandlerNetworkRangeChanged = new(
                orig => orig.SelectMany(y => y.Select(x => x)).ToArray(),
                TimeSpan.FromSeconds(1));
            // This self-subscription is what makes SomethingChanged fire after each throttled
            // batch; removing it leaves SomethingChanged subscribers without notifications.
            NetworkRangesChanged += OnNetworkRangesChangedRefresh;
        }

        /// <summary>
        /// Raised only from OnNetworkRangesChangedRefresh, with EventArgs.Empty, so listeners learn
        /// that something changed but not which ranges.
        /// </summary>
        public event AsyncEventHandler? SomethingChanged;

        /// <summary>
        /// disposedValue makes repeated Dispose calls do nothing after the first one.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    asyncEventHandlerNetworkRangeChanged?.Dispose();
                }
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Awaits the throttled handler's flush so that batches held for the interval are delivered
        /// before this returns.
        /// </summary>
        public async Task FlushAsync(CancellationToken none)
        {
            await Task.WhenAll([
                asyncEventHandlerNetworkRangeChanged.FlushAsync()
                ]);
        }

        /// <summary>
        /// Wraps a single id and operation in a one-element array so that it can be combined with
        /// other pending raises.
        /// </summary>
        public void OnNetworkRangeChanged(string NetworkRangeUUID, CrudOperations crud)
        {
            asyncEventHandlerNetworkRangeChanged.Raise(
                new NetworkRangeChangedEventArgDTO[]
                {
                    new (NetworkRangeUUID, crud)
                    });
        }

        /// <summary>
        /// Raises the caller's array unchanged; RemoveNetworkRangesAsync uses this to report all
        /// deleted ids in one raise.
        /// </summary>
        public void OnNetworkRangesChanged(NetworkRangeChangedEventArgDTO[] items, bool WithParentUpdate)
        {
            asyncEventHandlerNetworkRangeChanged.Raise(items);
            
        }

        /// <summary>
        /// Write-only adapter over a NetworkRangeDALV2. The constructor is private, so instances
        /// come only from UpdateWith. The caller's action runs synchronously against the entity,
        /// and any property it does not set keeps its current value.
        /// </summary>
        public class ApplyUpdateFunction : INetworkRangeUpdateV2
        {
            private readonly NetworkRangeDALV2 targetitem;

            private ApplyUpdateFunction(NetworkRangeDALV2 item)
            {
                this.targetitem = item;
            }

            public static NetworkRangeDALV2 UpdateWith(NetworkRangeDALV2 item, Action<INetworkRangeUpdateV2> action)
            {
                var func = new ApplyUpdateFunction(item);
                action.Invoke(func);
                return func.targetitem;
            }

            public string? NetworkRangeName { set => targetitem.NetworkRangeName = value; }
            public string? NetworkRangeCode { set => targetitem.NetworkRangeCode = value; }
            public string? NetworkRangeNotes { set => targetitem.NetworkRangeNotes = value; }
            public bool IncludedInAutoScanning { set => targetitem.IncludedInAutoScanning = value; }
            public bool AutoSenseLocalNetork { set => targetitem.AutoSenseLocalNetork = value; }
            public string? IPAddressEndScan { set => targetitem.IPAddressEndScan = value; }
            public string? IPAddressStartScan { set => targetitem.IPAddressStartScan = value; }
            public bool UseDefaultPorts { set => targetitem.UseDefaultPorts = value; }
            /// <summary>
            /// The ports array is copied into a new List, so the caller's array can change
            /// afterwards without affecting the entity; passing null makes ToList throw.
            /// </summary>
            public ushort[] ScanPorts { set => targetitem.ScanPorts = value.ToList(); }
        }

        public async Task<NetworkRangeDTOV2> CreateNetworkRangeAsync(Action<INetworkRangeUpdateV2> updateaction, CancellationToken cancellationToken)
        {
            int savechangescount = 0;
            NetworkRangeDTOV2? temp;

            using (var db = dbFactory.CreateDbContext())
            {
                // Adds a new entity with a fresh GUID string as its key, and tracks it before the
                // update action runs. The adapter has no setter for the key, so the action cannot
                // replace it.
                var dbentity = db.NetworkRanges.Add(new NetworkRangeDALV2()
                {
                    NetworkRangeUUID = Guid.NewGuid().ToString(),
                });

                ApplyUpdateFunction.UpdateWith(dbentity.Entity, updateaction);

                savechangescount = await db.SaveChangesAsync(cancellationToken);

                // FindAsync on the same context returns the already tracked entity, so the DTO
                // reflects the values that were just saved.
                temp = await this.GetOneOrDefault(db, dbentity.Entity.NetworkRangeUUID, cancellationToken);
            }

            // The Create event is raised only after the context is disposed and only when the save
            // wrote rows.
            if (savechangescount > 0)
            {
                this.OnNetworkRangeChanged(temp.NetworkRangeUUID, CrudOperations.Create);
            }
            return temp;
        }

        private async Task<NetworkRangeDTOV2?> GetOneOrDefault(DeviceModelContext db, string NetworkRangeUUID, CancellationToken cancellationToken)
        {
            // Looks up the row by primary key and returns null when no row matches, which callers
            // turn into null or an exception.
            var item = await db.NetworkRanges.FindAsync([NetworkRangeUUID], cancellationToken);
            if (item is null)
            {
                return null;
            }
            return Map2DTO(item);
        }

        public async Task RemoveNetworkRangesAsync(string[] NetworkRangeUUID, CancellationToken cancellationToken)
        {
            string[] removedUUIDs = [];
            int savechangescount = 0;
            using (var db = dbFactory.CreateDbContext())
            {
                // Duplicate ids are removed first, so ["a", "a", "b"] is queried as a and b. Ids
                // with no matching row are skipped without error.
                var temp = NetworkRangeUUID.Distinct().ToArray();
                var items = await db.NetworkRanges.Where(x => temp.Any(y => y == x.NetworkRangeUUID)).ToArrayAsync(cancellationToken);
                // Only ids that were actually found go into the Delete events.
                removedUUIDs = items.Select(x => x.NetworkRangeUUID).ToArray();

                db.NetworkRanges.RemoveRange(items);

                savechangescount = await db.SaveChangesAsync(cancellationToken);
            }
            if (savechangescount > 0)
            {
                // Sends one Delete entry for each removed id, all in a single raise.
                OnNetworkRangesChanged(removedUUIDs.Select(x => new NetworkRangeChangedEventArgDTO(x, CrudOperations.Delete)).ToArray(), false);
            }
            return;
        }

        public async Task<NetworkRangeDTOV2> GetNetworkRangeAsync(string NetworkRangeUUID, CancellationToken cancellationToken)
        {
            using (var db = dbFactory.CreateDbContext())
            {
                var temp = await GetOneOrDefault(db, NetworkRangeUUID, cancellationToken);
                // An unknown id throws EntityNotFoundException instead of returning null.
                return temp ?? throw new EntityNotFoundException<NetworkRangeDALV2>(NetworkRangeUUID);
            }
        }

        public async Task<NetworkRangeDTOV2> UpdateNetworkRangeAsync(string NetworkRangeUUID, Action<INetworkRangeUpdateV2> updateaction, CancellationToken cancellationToken)
        {
            int savechangescount = 0;
            NetworkRangeDTOV2? temp;
            using (var db = dbFactory.CreateDbContext())
            {
                var dbentity = await db.NetworkRanges.FindAsync([NetworkRangeUUID], cancellationToken);
                if (dbentity is null)
                {
                    // An unknown id throws before any change is applied or saved.
                    throw new EntityNotFoundException<NetworkRangeDALV2>(NetworkRangeUUID);
                }

                ApplyUpdateFunction.UpdateWith(dbentity, updateaction);

                // The timestamp is set even when the action changed nothing, so the save normally
                // has a modified row and the Update event still fires.
                dbentity.UpdatedUTC = DateTime.UtcNow;

                savechangescount = await db.SaveChangesAsync(cancellationToken);

                temp = await this.GetOneOrDefault(db, dbentity.NetworkRangeUUID, cancellationToken);
            }

            if (savechangescount > 0)
            {
                this.OnNetworkRangeChanged(temp.NetworkRangeUUID, CrudOperations.Update);
            }
            return temp;
        }

        public async Task<NetworkRangeDTOV2[]> GetNetworkRangesAsync(CancellationToken cancellationToken)
        {
            using (var db = dbFactory.CreateDbContext())
            {
                // Loads every row with no filter or ordering, then maps each row to a DTO.
                var item = await db.NetworkRanges.ToArrayAsync(cancellationToken);
                return item.Select(Map2DTO).ToArray();
            }
        }

        /// <summary>
        /// Copies the entity fields into a new DTO. ScanPorts is converted with ToValueList, so the
        /// DTO does not hold the entity's list instance.
        /// </summary>
        private static NetworkRangeDTOV2 Map2DTO(NetworkRangeDALV2 item)
        {
            return new NetworkRangeDTOV2()
            {
                NetworkRangeUUID = item.NetworkRangeUUID,
                NetworkRangeName = item.NetworkRangeName,
                NetworkRangeCode = item.NetworkRangeCode,
                NetworkRangeNotes = item.NetworkRangeNotes,
                AutoSenseLocalNetork = item.AutoSenseLocalNetork,
                IncludedInAutoScanning = item.IncludedInAutoScanning,
                IPAddressEndScan = item.IPAddressEndScan,
                IPAddressStartScan = item.IPAddressStartScan,
                UseDefaultPorts = item.UseDefaultPorts,
                ScanPorts = item.ScanPorts.ToValueList(),
                AddedUTC = item.AddedUTC,
                UpdatedUTC = item.UpdatedUTC
            };
        }

        /// <summary>
        /// Ignores the changed items and forwards only the sender, turning each throttled batch
        /// into one SomethingChanged notification.
        /// </summary>
        private Task OnNetworkRangesChangedRefresh(object? sender, NetworkRangeChangedEventArgDTO[] items)
        {
            return SomethingChanged.InvokeAsync(sender, EventArgs.Empty);
        }
    }
}
