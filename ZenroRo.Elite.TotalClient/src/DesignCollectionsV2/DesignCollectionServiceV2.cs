/*
 * Manages design collections, each kept as a database record plus a folder of design files under
 * the persistence service's staging path. Every operation opens its own short-lived
 * DeviceModelContext from the factory. After a write, the record is re-read through
 * BackingLogic_GetDesignCollectionsAsync to build a DTO with its device and screenshot UUIDs. The
 * BackingLogic_* methods raise no events, so composite operations such as copy and zip import can
 * chain several writes and announce the result once. Change notifications go through three
 * throttled handlers, and each of them also relays to SomethingChanged.
 */
using ZenroRo.Core.Tools;
using ZenroRo.Core.Tools.Abstractions.IO;
using ZenroRo.Core.Tools.AsyncEvent;
using ZenroRo.Core.Tools.AsyncEventWithThrottle;
using ZenroRo.Core.Tools.Collections;
using ZenroRo.Core.Tools.IO;
using ZenroRo.Elite.TotalClient.Abstractions.CommonV2;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2;
using ZenroRo.Elite.TotalClient.Abstractions.PersistenceServicesV2;
using ZenroRo.Elite.TotalClient.CommonV2;
using ZenroRo.Elite.TotalClient.DAL.DeviceModel;
using ZenroRo.ElitePI.DesignerV2;
using ZenroRo.ElitePI.DesignerV2.Abstractions.Storage;
using ZenroRo.ElitePI.DesignerV2.StorageProviders.Common;
using ZenroRo.ElitePI.DesignerV2.StorageProviders.Compressed;
using ZenroRo.ElitePI.DesignerV2.StorageProviders.LocalFileSystem;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

namespace ZenroRo.Elite.TotalClient.DesignCollectionsV2
{
    /// <summary>
    /// Implements several service interfaces over the same instance. All fields are readonly and
    /// set in the constructor, so calls share no mutable state except the event handlers and the
    /// dispose flag.
    /// </summary>
    internal class DesignCollectionServiceV2 :
        ISimpleRefreshEvent,
        IDesignCollectionServiceV2,
        IDesignCollectionEventPublisherServiceV2,
        IDesignCollectionAdvancedServiceV2,
        IDisposable
    {
        /// <summary>
        /// Set by Dispose(bool) so the handlers are disposed only on the first call.
        /// </summary>
        private bool disposedValue;
        /// <summary>
        /// Subscriptions are forwarded to the throttled handler, so subscribers receive what that
        /// handler emits rather than being invoked directly by each Raise call.
        /// </summary>
        public event AsyncEventHandler<DesignCollectionChangedEventArgDTO[]>? DesignCollectionsChanged
        {
            add { asyncEventHandlerDesignCollectionChanged.Event += value; }
            remove { asyncEventHandlerDesignCollectionChanged.Event -= value; }
        }
        /// <summary>
        /// Built with a combiner that flattens several raised arrays into one. For example, batches
        /// [a] and [b, c] become [a, b, c].
        /// </summary>
        private readonly AsyncEventHandlerWithThrottle<DesignCollectionChangedEventArgDTO[], DesignCollectionChangedEventArgDTO[]> asyncEventHandlerDesignCollectionChanged;

        public event AsyncEventHandler<DesignCollectionPublishedDevicesChangedEventArgDTO[]>? DesignCollectionPublishedDevicesChanged
        {
            add { asyncEventHandlerDesignCollectionPublishedDevicesChanged.Event += value; }
            remove { asyncEventHandlerDesignCollectionPublishedDevicesChanged.Event -= value; }
        }

        private readonly AsyncEventHandlerWithThrottle<DesignCollectionPublishedDevicesChangedEventArgDTO[], DesignCollectionPublishedDevicesChangedEventArgDTO[]> asyncEventHandlerDesignCollectionPublishedDevicesChanged;

        public event AsyncEventHandler<DesignCollectionScreenShotsChangedEventArgDTO[]>? DesignCollectionScreenShotsChanged
        {
            add { asyncEventHandlerDesignCollectionScreenShotsChanged.Event += value; }
            remove { asyncEventHandlerDesignCollectionScreenShotsChanged.Event -= value; }
        }
        private readonly AsyncEventHandlerWithThrottle<DesignCollectionScreenShotsChangedEventArgDTO[], DesignCollectionScreenShotsChangedEventArgDTO[]> asyncEventHandlerDesignCollectionScreenShotsChanged;
        /// <summary>
        /// Kept for resolving ILoggerFactory and ITempFileService later, and for creating zip
        /// providers from streams.
        /// </summary>
        private readonly IServiceProvider serviceProvider;
        private readonly ILoggerFactory loggerFactory;
        private readonly ILogger logger;
        private readonly IDbContextFactory<DeviceModelContext> dbFactory;
        private readonly IPersistenceService persistenceService;
        /// <summary>
        /// Run against the same context immediately before every full listing in
        /// GetDesignCollectionsAsync.
        /// </summary>
        private readonly IPruner pruneDesignCollections;


        /// <summary>
        /// Raised without payload from handlers that the constructor attaches to the three typed
        /// events.
        /// </summary>
        public event AsyncEventHandler? SomethingChanged = null;

        /// <summary>
        /// The three arguments are null-checked. The context factory and the persistence service
        /// are resolved with GetRequiredService, which throws if either is not registered.
        /// </summary>
        public DesignCollectionServiceV2(
            ILogger<DesignCollectionServiceV2> logger,
            IServiceProvider serviceProvider,
            ILoggerFactory loggerFactory)
        {
            this.serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
            this.loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this.dbFactory = serviceProvider.GetRequiredService<IDbContextFactory<DeviceModelContext>>();
            this.persistenceService = serviceProvider.GetRequiredService<IPersistenceService>();
            this.pruneDesignCollections = new PruneDesignCollections(logger, serviceProvider.GetRequiredService<IPersistenceService>());

            // Each handler gets the same flattening combiner and a one-second TimeSpan, which are
            // passed to the throttle class.
            this.asyncEventHandlerDesignCollectionChanged = new AsyncEventHandlerWithThrottle<DesignCollectionChangedEventArgDTO[], DesignCollectionChangedEventArgDTO[]>(
                e => e.SelectMany(y => (from x in y select x)).ToArray(),
                TimeSpan.FromSeconds(1.0));

            this.asyncEventHandlerDesignCollectionPublishedDevicesChanged = new AsyncEventHandlerWithThrottle<DesignCollectionPublishedDevicesChangedEventArgDTO[], DesignCollectionPublishedDevicesChangedEventArgDTO[]>(
                e => e.SelectMany(y => (from x in y select x)).ToArray(),
                TimeSpan.FromSeconds(1.0));

            this.asyncEventHandlerDesignCollectionScreenShotsChanged = new AsyncEventHandlerWithThrottle<DesignCollectionScreenShotsChangedEventArgDTO[], DesignCollectionScreenShotsChangedEventArgDTO[]>(
                e => e.SelectMany(y => (from x in y select x)).ToArray(),
                TimeSpan.FromSeconds(1.0));

            // These handlers attach at construction, before any outside subscriber. A listener on
            // SomethingChanged therefore sees one signal for each delivery of any of the three
            // kinds, with EventArgs.Empty in place of the payload.
            this.DesignCollectionPublishedDevicesChanged += (s, e) => this.SomethingChanged.InvokeAsync(s, EventArgs.Empty);
            this.DesignCollectionsChanged += (s, e) => this.SomethingChanged.InvokeAsync(s, EventArgs.Empty);
            this.DesignCollectionScreenShotsChanged += (s, e) => this.SomethingChanged.InvokeAsync(s, EventArgs.Empty);
        }

        /// <summary>
        /// Used by zip import as the code when the caller's update action leaves the code blank.
        /// </summary>
        public string DesignCollectionCodeInitialValue => "v1";


        /// <summary>
        /// Only the three throttled handlers are owned here. Database contexts are created and
        /// disposed inside each call.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (this.asyncEventHandlerDesignCollectionChanged != null) this.asyncEventHandlerDesignCollectionChanged.Dispose();
                    if (this.asyncEventHandlerDesignCollectionPublishedDevicesChanged != null) this.asyncEventHandlerDesignCollectionPublishedDevicesChanged.Dispose();
                    if (this.asyncEventHandlerDesignCollectionScreenShotsChanged != null) this.asyncEventHandlerDesignCollectionScreenShotsChanged.Dispose();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Waits for all three handlers to flush concurrently, so queued notifications are
        /// delivered before the task completes.
        /// </summary>
        public async Task FlushAsync(CancellationToken none)
        {
            await Task.WhenAll([
                this.asyncEventHandlerDesignCollectionChanged.FlushAsync(),
                this.asyncEventHandlerDesignCollectionPublishedDevicesChanged.FlushAsync(),
                this.asyncEventHandlerDesignCollectionScreenShotsChanged.FlushAsync()]);
        }

        /// <summary>
        /// Wraps one UUID and operation in a one-element array so single changes take the same
        /// throttled path as batches.
        /// </summary>
        public void OnDesignCollectionChanged(string DisplayDesignCollectionUUID, CrudOperations crud)
        {
            this.asyncEventHandlerDesignCollectionChanged.Raise([new DesignCollectionChangedEventArgDTO(DisplayDesignCollectionUUID, crud)]);

        }

        /// <summary>
        /// Passes the array to the collection-changed handler as given, without filtering or
        /// deduplicating it.
        /// </summary>
        public void OnDesignCollectionsChanged(DesignCollectionChangedEventArgDTO[] items, bool WithParentUpdate)
        {
            this.asyncEventHandlerDesignCollectionChanged.Raise(items);
        }

        public void OnDesignCollectionPublishedDevicesChanged(DesignCollectionPublishedDevicesChangedEventArgDTO[] items)
        {
            this.asyncEventHandlerDesignCollectionPublishedDevicesChanged.Raise(items);
        }

        public void OnDesignCollectionScreenShotsChanged(DesignCollectionScreenShotsChangedEventArgDTO[] items)
        {
            this.asyncEventHandlerDesignCollectionScreenShotsChanged.Raise(items);
        }


        // The backing logic here
        public async Task<(DesignCollectionDTOV2 datatransferobject, int savechangescount)> BackingLogic_CreateDesignCollectionNoEventAsync(Action<IDesignCollectionUpdateV2> updateaction, CancellationToken cancellationToken)
        {
            // Inserts a record with a fresh GUID as UUID and a null hash, applies the caller's
            // setters, saves, and re-reads the DTO on the same context. The save count is returned
            // so that wrappers can decide whether to raise Create.
            int savechangescount = 0;

            using var db = dbFactory.CreateDbContext();

            // The hash stays null until BackingLogic_UpdatePropertiesAfterWritingAsync computes it
            // from the design files.
            var dbentity = db.DesignCollections.Add(new DesignCollectionDALV2()
            {
                DesignCollectionUUID = Guid.NewGuid().ToString(),
                DesignCollectionHash = null,
            });
            // The update interface has no UUID or hash setter, so the action cannot overwrite the
            // preset values. It only changes the tracked entity before the save.
            ApplyUpdateFunction.UpdateWith(dbentity.Entity, updateaction);

            var r = await db.SaveChangesAsync(cancellationToken);
            savechangescount = r;

            var result = await GetOneOrDefaultAsync(db, dbentity.Entity.DesignCollectionUUID, cancellationToken);
            // Throws ArgumentNullException if the record just saved cannot be read back.
            ArgumentNullException.ThrowIfNull(result, nameof(result));

            return (result, savechangescount);

        }


        /// <summary>
        /// Raises Create only when the save reported at least one written row.
        /// </summary>
        public async Task<DesignCollectionDTOV2> CreateDesignCollectionAsync(Action<IDesignCollectionUpdateV2> updateaction, CancellationToken cancellationToken)
        {
            var (result, savechangescount) = await this.BackingLogic_CreateDesignCollectionNoEventAsync(updateaction, cancellationToken);

            if (savechangescount > 0)
            {
                this.OnDesignCollectionChanged(result.DesignCollectionUUID, CrudOperations.Create);
            }

            return result;
        }


        /// <summary>
        /// Pairs a write provider with a scoped temp file so the caller can release both with one
        /// Dispose. The provider is disposed before the temp file.
        /// </summary>
        internal class __IScopedTempFileReadWriteProvider : IScopedTempFileReadWriteProvider
        {
            public required IFileReadWriteProvider ReadWriteProvider { get; set; }

            public required IScopedTempFile scopedTempFile { get; set; }

            public void Dispose()
            {
                this.ReadWriteProvider?.Dispose();
                this.scopedTempFile?.Dispose();
            }
        }

        /// <summary>
        /// Write-only adapter over an entity. The constructor is private, so instances exist only
        /// inside UpdateWith, and each setter writes straight to the entity.
        /// </summary>
        public class ApplyUpdateFunction : IDesignCollectionUpdateV2
        {
            private readonly DesignCollectionDALV2 targetitem;

            private ApplyUpdateFunction(DesignCollectionDALV2 item)
            {
                this.targetitem = item;
            }
            /// <summary>
            /// Runs the action against the given entity and returns that same instance. Properties
            /// the action does not set keep their current values.
            /// </summary>
            public static DesignCollectionDALV2 UpdateWith(DesignCollectionDALV2 item, Action<IDesignCollectionUpdateV2> action)
            {
                var updater = new ApplyUpdateFunction(item);
                action.Invoke(updater);
                return updater.targetitem;
            }
            public string? DesignCollectionName { set => targetitem.DesignCollectionName = value; }
            public string? DesignCollectionCode { set => targetitem.DesignCollectionCode = value; }
            public string? DesignCollectionNotes { set => targetitem.DesignCollectionNotes = value; }
            public bool DesignCollectionReadonly { set => targetitem.DesignCollectionReadonly = value; }
            public string? DesignCollectionBasedOnCollectionUUID { set => targetitem.DesignCollectionBasedOnCollectionUUID = value; }
        }

        /// <summary>
        /// Filters by UUID and returns the first DTO found, or null when no record matches.
        /// </summary>
        private async Task<DesignCollectionDTOV2?> GetOneOrDefaultAsync(DeviceModelContext db, string DisplayDesignCollectionUUID, CancellationToken cancellationToken)
        {
            var items = await BackingLogic_GetDesignCollectionsAsync(db, x => x.DesignCollectionUUID == DisplayDesignCollectionUUID, cancellationToken);
            return items.FirstOrDefault();
        }

        /// <summary>
        /// Before deleting, unlinks screenshots by setting their collection UUID to null and moves
        /// children up to the deleted record's parent. For example, with A &lt;- B &lt;- C,
        /// removing B leaves C based on A. An unknown UUID is returned with an empty child list and
        /// nothing is written.
        /// </summary>
        private async Task<(string uuid, string[] childuuids)> RemoveDesignCollectionAsync(string DisplayDesignCollectionUUID, CancellationToken cancellationToken)
        {
            var childUUIDs = new List<string>(); // dont forget to notify ChildUUIDs

            using (var db = this.dbFactory.CreateDbContext())
            {
                var itemToDelete = await db.DesignCollections.Where(x => DisplayDesignCollectionUUID == x.DesignCollectionUUID).FirstOrDefaultAsync();

                if (itemToDelete != null)
                {
                    // Loaded synchronously with ToList. The tracked records are changed in memory
                    // and written by the first SaveChangesAsync.
                    var relatedRecords = db.DeviceScreenShots.Where(r => r.DesignCollectionUUID == DisplayDesignCollectionUUID).ToList();
                    foreach (var record in relatedRecords)
                    {
                        record.DesignCollectionUUID = null;
                    }

                    var parent = itemToDelete.DesignCollectionBasedOnCollectionUUID;
                    // Children are the records whose BasedOn UUID equals the one being removed.
                    // Their UUIDs are returned so the caller can announce them as updated.
                    var children = await db.DesignCollections.Where(x => x.DesignCollectionBasedOnCollectionUUID == itemToDelete.DesignCollectionUUID).ToListAsync();
                    foreach (var child in children)
                    {
                        // Update marks the whole child entity as modified. The parent assignment
                        // follows on the same tracked instance.
                        db.Update(child);
                        child.DesignCollectionBasedOnCollectionUUID = parent;
                    }

                    // Writes the cleared screenshot links and the re-parented children in a save
                    // of their own, before the record itself is removed by the second save.
                    await db.SaveChangesAsync(cancellationToken);

                    // Captured after the save. The null-forgiving operator treats the child UUIDs
                    // as always set.
                    childUUIDs = children.Select(x => x.DesignCollectionUUID!).ToList();

                    db.DesignCollections.Remove(itemToDelete);
                    await db.SaveChangesAsync(cancellationToken);
                }
            }

            // Returns the input UUID whether or not a record existed, so the caller announces a
            // Delete for it either way.
            return (DisplayDesignCollectionUUID, childUUIDs.ToArray());
        }

        /// <summary>
        /// Removes the collections one at a time, each in its own context, then raises one Delete
        /// batch and one Update batch. For example, removing [B, C] where C is based on B gives
        /// deleted [B, C] and children [C]. Except drops C from the updates, so C is reported only
        /// as deleted.
        /// </summary>
        public async Task RemoveDesignCollectionsAsync(string[] DisplayDesignCollectionUUID, CancellationToken cancellationToken)
        {
            var deletedUUIDs = new List<string>();
            var updatedUUIDs = new List<string>();

            foreach (var uuid in DisplayDesignCollectionUUID)
            {
                var result = await this.RemoveDesignCollectionAsync(uuid, cancellationToken);

                deletedUUIDs.Add(result.uuid);
                updatedUUIDs.AddRange(result.childuuids);
            }

            deletedUUIDs = deletedUUIDs.Distinct().ToList();
            updatedUUIDs = updatedUUIDs.Distinct().Except(deletedUUIDs).ToList();

            if (deletedUUIDs.Any())
            {
                var args = deletedUUIDs.Select(x => new DesignCollectionChangedEventArgDTO(x, CrudOperations.Delete)).ToArray();
                this.OnDesignCollectionsChanged(args, false);
            }

            if (updatedUUIDs.Any())
            {
                var args = updatedUUIDs.Select(x => new DesignCollectionChangedEventArgDTO(x, CrudOperations.Update)).ToArray();
                this.OnDesignCollectionsChanged(args, false);
            }
        }

        /// <summary>
        /// Throws EntityNotFoundException instead of returning null when the UUID has no record.
        /// </summary>
        public async Task<DesignCollectionDTOV2> GetDesignCollectionAsync(string DisplayDesignCollectionUUID, CancellationToken cancellationToken)
        {
            using (var db = this.dbFactory.CreateDbContext())
            {
                var temp = await GetOneOrDefaultAsync(db, DisplayDesignCollectionUUID, cancellationToken);
                return temp ?? throw new EntityNotFoundException<DesignCollectionDALV2>(DisplayDesignCollectionUUID);
            }

        }

        /// <summary>
        /// Goes through GetDesignCollectionsAsync, so pruning runs first. For each UUID it keeps
        /// the item with the latest UpdatedUTC. On a tie the first item seen stays, because the
        /// comparison is strict.
        /// </summary>
        public async Task<DesignCollectionDTOV2[]> GetRecentDesignCollectionsAsync(CancellationToken cancellationToken)
        {
            using (var db = this.dbFactory.CreateDbContext())
            {
                var temp = await this.GetDesignCollectionsAsync(cancellationToken);

                var recentCollections = temp
                    .GroupBy(x => x.DesignCollectionUUID)
                    .Select(g => g.Aggregate((a, x) => x.UpdatedUTC > a.UpdatedUTC ? x : a))
                    .ToArray();

                return recentCollections ?? [];
            }
        }

        /// <summary>
        /// Also prunes first through GetDesignCollectionsAsync, then keeps only the collections
        /// flagged read-only.
        /// </summary>
        public async Task<DesignCollectionDTOV2[]> GetReadOnlyDesignCollectionsAsync(CancellationToken cancellationToken)
        {
            using (var db = this.dbFactory.CreateDbContext())
            {
                var temp = await this.GetDesignCollectionsAsync(cancellationToken);

                var readOnlyCollections = temp
                    .Where(x => x.DesignCollectionReadonly)
                    .ToArray();

                return readOnlyCollections ?? [];
            }
        }

        /// <summary>
        /// Loads the record by primary key and throws ArgumentNullException when it is missing. The
        /// save count can be 0 when EF Core finds no modified values, which the public wrapper uses
        /// to suppress the event.
        /// </summary>
        private async Task<(DesignCollectionDTOV2 datatransferobject, int savechangescount)> BackingLogic_UpdateDesignCollectionNoEventsAsync(string DisplayDesignCollectionUUID, Action<IDesignCollectionUpdateV2> updateaction, CancellationToken cancellationToken)
        {
            int savechangescount = 0;

            using var db = dbFactory.CreateDbContext();

            var dbentity = await db.DesignCollections.FindAsync([DisplayDesignCollectionUUID], cancellationToken);
            ArgumentNullException.ThrowIfNull(dbentity, nameof(dbentity));
            ApplyUpdateFunction.UpdateWith(dbentity, updateaction);

            var r = await db.SaveChangesAsync(cancellationToken);
            savechangescount = r;

            var result = await GetOneOrDefaultAsync(db, dbentity.DesignCollectionUUID, cancellationToken);
            ArgumentNullException.ThrowIfNull(result, nameof(result));

            return (result, savechangescount);
        }

        /// <summary>
        /// Raises Update only when the save wrote rows, so an action that changes nothing produces
        /// no notification.
        /// </summary>
        public async Task<DesignCollectionDTOV2> UpdateDesignCollectionAsync(string DisplayDesignCollectionUUID, Action<IDesignCollectionUpdateV2> updateaction, CancellationToken cancellationToken)
        {
            var (result, savechangescount) = await this.BackingLogic_UpdateDesignCollectionNoEventsAsync(DisplayDesignCollectionUUID, updateaction, cancellationToken);

            if (savechangescount > 0)
            {
                this.OnDesignCollectionChanged(result.DesignCollectionUUID, CrudOperations.Update);
            }

            return result;
        }

        // --------------------------------
        private async Task<DesignCollectionDTOV2[]> BackingLogic_GetDesignCollectionsAsync(DeviceModelContext db, Expression<Func<DesignCollectionDALV2, bool>> predicate, CancellationToken cancellationToken)
        {
            // The predicate is an expression tree, so EF Core translates it into the query. Each
            // row projects the entity, its device UUIDs, and its screenshot UUIDs with timestamps
            // in one round trip.
            var filtered = db.DesignCollections.Where(predicate);

            var qQuery = from d in filtered
                         select new
                         {
                             DC = d,
                             DeviceUUIDs = from x in d.Devices! select x.DeviceUUID,
                             DeviceScreenShotUUIDs = from y in d.DesignCollectionScreenShots select new { DeviceScreenShotUUID = y.DeviceScreenShotUUID, UpdatedUTC = y.UpdatedUTC },
                         };

            // Logs the generated query text at Debug level through the logger.
            Debugger.DebugLogDatabaseQueryCommand(qQuery, msg => logger.LogDebug("{msg}", msg));

            var zz = await qQuery.ToArrayAsync(cancellationToken);

            // Screenshots are ordered newest first by UpdatedUTC in memory, after the query has
            // run, and then reduced to their UUIDs.
            var items = zz.Select(x => Map2DTO(x.DC, x.DeviceUUIDs.ToArray(), x.DeviceScreenShotUUIDs.OrderByDescending(a => a.UpdatedUTC).Select(b => b.DeviceScreenShotUUID).ToArray())).ToArray();

            return items;

        }

        /// <summary>
        /// Pruning runs on the same context before the unfiltered query, so pruned records do not
        /// appear in the result.
        /// </summary>
        public async Task<DesignCollectionDTOV2[]> GetDesignCollectionsAsync(CancellationToken cancellationToken)
        {
            using (var db = this.dbFactory.CreateDbContext())
            {
                await pruneDesignCollections.PruneAsync(db, cancellationToken);
                var items = await BackingLogic_GetDesignCollectionsAsync(db, x => true, cancellationToken);
                return items;
            }
        }

        /// <summary>
        /// A missing resolution maps to width 0 and height 0 through ResolutionFactory. The UUID is
        /// taken as non-null.
        /// </summary>
        private static DesignCollectionDTOV2 Map2DTO(DesignCollectionDALV2 item, string[] deviceUUIDs, string[] deviceScreenShotUUIDs)
        {
            return new DesignCollectionDTOV2()
            {
                DesignCollectionUUID = item.DesignCollectionUUID!,
                DesignCollectionName = item.DesignCollectionName,
                DesignCollectionCode = item.DesignCollectionCode,
                DesignCollectionNotes = item.DesignCollectionNotes,
                DesignCollectionHash = item.DesignCollectionHash,
                DesignCollectionReadonly = item.DesignCollectionReadonly,
                DesignCollectionBasedOnCollectionUUID = item.DesignCollectionBasedOnCollectionUUID,

                DeviceUUIDs = deviceUUIDs,
                DeviceScreenShotUUIDs = deviceScreenShotUUIDs,

                AddedUTC = item.AddedUTC,
                UpdatedUTC = item.UpdatedUTC,

                DesignCollectionResolution = ResolutionFactory.Create(item.DesignCollectionResolution?.Width ?? 0, item.DesignCollectionResolution?.Height ?? 0),
            };

        }


        /// <summary>
        /// Looks the record up only to confirm it exists, then returns a provider over the
        /// collection's uncompressed folder. The caller owns and disposes the provider.
        /// </summary>
        public async Task<IFileReadProvider> GetFileReadProviderAsync(string DesignCollectionUUID, CancellationToken cancellationToken)
        {
            DesignCollectionDALV2 item;
            using (var db = dbFactory.CreateDbContext())
            {
                item = await db.DesignCollections.FindAsync([DesignCollectionUUID]) ?? throw new EntityNotFoundException<DesignCollectionDALV2>(DesignCollectionUUID);
            }
            var tempprovider = _GetCommonSystemProvidersReadOnly(DesignCollectionUUID, item.DesignCollectionName!);
            return tempprovider;
        }
        /// <summary>
        /// convenience method
        /// </summary>
        private IFileReadProvider _GetCommonSystemProvidersReadOnly2(string designCollectionUUID, string designCollectionName)
        {
            // The path is the first .zip already in the collection folder, or <name>.zip when
            // there is none. The zip is opened in Read mode.
            var (zippath, bakpath) = GetDesignCollectionPathForZips(designCollectionUUID, designCollectionName);
            return new ZipArchiveFileSystemProvider(zippath, loggerFactory, ZipArchiveStreamMode.Read);

        }

        /// <summary>
        /// convenience method
        /// </summary>
        private IFileReadWriteProvider _GetCommonSystemProvidersReadWrite2(string designCollectionUUID, string designCollectionName)
        {
            // Same path resolution as the read-only variant, but the archive is opened in Create
            // mode.
            var (zippath, bakpath) = GetDesignCollectionPathForZips(designCollectionUUID, designCollectionName);
            return new ZipArchiveFileSystemProvider(zippath, loggerFactory, ZipArchiveStreamMode.Create);

        }

        /// <summary>
        /// The folder depends only on the UUID: &lt;staging&gt;/&lt;safe UUID&gt;/Design. The
        /// provider reads from and writes to that folder directly.
        /// </summary>
        private IFileReadProvider _GetCommonSystemProvidersReadOnly(string designCollectionUUID, string designCollectionName)
        {
            var uncompressedfolderpath = GetDesignCollectionPathForUncompressed(designCollectionUUID);
            return new LocalFileSystemProvider(uncompressedfolderpath, loggerFactory);
        }

        /// <summary>
        /// Returns a provider over the same folder as the read-only variant, typed for writing.
        /// </summary>
        private IFileReadWriteProvider _GetCommonSystemProvidersReadWrite(string designCollectionUUID, string designCollectionName)
        {
            var uncompressedfolderpath = GetDesignCollectionPathForUncompressed(designCollectionUUID);
            return new LocalFileSystemProvider(uncompressedfolderpath, loggerFactory);
        }

        /// <summary>
        /// Refuses read-only collections with InvalidOperationException. The flag is checked only
        /// when the provider is created.
        /// </summary>
        public async Task<IFileReadWriteProvider> GetFileReadWriteProviderAsync(string DesignCollectionUUID, CancellationToken cancellationToken)
        {
            DesignCollectionDALV2 item;
            using (var db = dbFactory.CreateDbContext())
            {
                item = await db.DesignCollections.FindAsync([DesignCollectionUUID]) ?? throw new EntityNotFoundException<DesignCollectionDALV2>(DesignCollectionUUID);

                if (item.DesignCollectionReadonly)
                {
                    throw new InvalidOperationException("Design Library is readonly");
                }
            }
            var tempprovider = _GetCommonSystemProvidersReadWrite(DesignCollectionUUID, item.DesignCollectionName!);
            return tempprovider;
        }

        /// <summary>
        /// Copies the collection's design into a new desktop folder and returns a writer over that
        /// copy, so edits do not touch the collection's own files. Read-only collections are
        /// refused first, just as for direct write providers.
        /// </summary>
        public async Task<IScopedTempFileReadWriteProvider> GetScopedTempFileReadWriteProviderAsync(string DesignCollectionUUID, CancellationToken cancellationToken)
        {
            DesignCollectionDALV2 item;
            using (var db = dbFactory.CreateDbContext())
            {
                item = await db.DesignCollections.FindAsync([DesignCollectionUUID]) ?? throw new EntityNotFoundException<DesignCollectionDALV2>(DesignCollectionUUID);

                if (item.DesignCollectionReadonly)
                {
                    throw new InvalidOperationException("Design Library is readonly");
                }
            }

            var scopedtempfile = new ScopedTempFile();
            // The folder name gets a GUID suffix, so repeated calls for the same collection each
            // get a separate folder.
            var temppath = GetTempFolderOnDesktop(item.DesignCollectionName!);

            IFileReadWriteProvider localFileSystemProvider;
            // The design is loaded from the uncompressed folder and saved into the desktop folder.
            // The read provider is disposed once the copy is done.
            using (var tempprovider = _GetCommonSystemProvidersReadOnly(DesignCollectionUUID, item.DesignCollectionName!))
            {
                localFileSystemProvider = new LocalFileSystemProvider(temppath, loggerFactory);
                var org_design = await DesignHelpers.LoadAsync(loggerFactory, tempprovider, cancellationToken);
                await DesignHelpers.SaveCopyAsync(org_design, localFileSystemProvider, cancellationToken, false);
            }
            // The caller owns the wrapper, and disposing it releases both the provider and the
            // scoped temp file.
            var result = new __IScopedTempFileReadWriteProvider()
            {
                ReadWriteProvider = localFileSystemProvider,
                scopedTempFile = scopedtempfile
            };

            return result;

        }



        /// <summary>
        /// Runs in three phases. It reads the name in one context, loads the design from the
        /// uncompressed folder to get its size and hash, then writes in a second context. Hash,
        /// UpdatedUTC and resolution are written only when the hash differs from the stored one.
        /// </summary>
        public async Task<(DesignCollectionDTOV2 datatransferobject, int savechangescount)> BackingLogic_UpdatePropertiesAfterWritingAsync(string DesignCollectionUUID, CancellationToken cancellationToken)
        {

            int savechangescount = 0;
            string DesignCollectionName;

            using (var db = dbFactory.CreateDbContext())
            {
                var item = await db.DesignCollections.FindAsync([DesignCollectionUUID]) ?? throw new EntityNotFoundException<DesignCollectionDALV2>(DesignCollectionUUID);
                DesignCollectionName = item.DesignCollectionName!;
            }
            // This call also creates the <staging>/<UUID> directory if it does not exist yet.
            var (zippath, bakpath) = GetDesignCollectionPathForZips(DesignCollectionUUID, DesignCollectionName!);

            string hash;
            int width, height;
            using (var tempprovider = _GetCommonSystemProvidersReadOnly(DesignCollectionUUID, DesignCollectionName))
            {
                var design = await DesignHelpers.LoadAsync(loggerFactory, tempprovider, cancellationToken);
                width = design.Size.Width;
                height = design.Size.Height;
                hash = await DesignHelpers.GetHashAsync(tempprovider, cancellationToken);
            };

            DesignCollectionDTOV2 resultdto;
            using (var db = dbFactory.CreateDbContext())
            {
                var item = await db.DesignCollections.FindAsync([DesignCollectionUUID]) ?? throw new EntityNotFoundException<DesignCollectionDALV2>(DesignCollectionUUID);

                // For example, rewriting identical files yields the same hash, so the save count
                // stays 0 and the public wrapper raises no Update.
                if (item.DesignCollectionHash != hash)
                {
                    item.DesignCollectionHash = hash;
                    item.UpdatedUTC = DateTime.UtcNow;
                    item.DesignCollectionResolution = new ResolutionValueTuple() { Height = height, Width = width };
                    savechangescount = await db.SaveChangesAsync(cancellationToken);
                }
                // The DTO is re-read whether or not anything was saved, so callers always get the
                // current record.
                resultdto = await GetOneOrDefaultAsync(db, DesignCollectionUUID, cancellationToken);
                ArgumentNullException.ThrowIfNull(resultdto, nameof(resultdto));
            }

            return (resultdto, savechangescount);
        }


        /// <summary>
        /// Raises Update only when the hash changed and the new values were saved.
        /// </summary>
        public async Task<DesignCollectionDTOV2> UpdatePropertiesAfterWritingAsync(string DesignCollectionUUID, CancellationToken cancellationToken)
        {
            var (item, savechangescount) = await this.BackingLogic_UpdatePropertiesAfterWritingAsync(DesignCollectionUUID, cancellationToken);

            if (savechangescount > 0)
            {
                this.OnDesignCollectionChanged(DesignCollectionUUID, CrudOperations.Update);
            }

            return item;
        }

        /// <summary>
        /// Same read-only check and folder as GetFileReadWriteProviderAsync, returned as a
        /// write-only interface. Zip import relies on this method, so it must run before the
        /// read-only flag is set.
        /// </summary>
        public async Task<IFileWriteProvider> GetWriteProviderAsync(string DesignCollectionUUID, CancellationToken cancellationToken)
        {
            DesignCollectionDALV2 item;
            using (var db = dbFactory.CreateDbContext())
            {
                item = await db.DesignCollections.FindAsync([DesignCollectionUUID]) ?? throw new EntityNotFoundException<DesignCollectionDALV2>(DesignCollectionUUID);

                if (item.DesignCollectionReadonly)
                {
                    throw new InvalidOperationException("Design Library is readonly");
                }
            }
            var tempprovider = _GetCommonSystemProvidersReadWrite(DesignCollectionUUID, item.DesignCollectionName!);
            return tempprovider;
        }

        /// <summary>
        /// The UUID is made filesystem-safe with '_' as replacement. CreateDirectory is a no-op
        /// when the folder already exists, so the path is always ready to use.
        /// </summary>
        private string GetDesignCollectionPathForUncompressed(string DesignCollectionUUID)
        {
            var safecontext_UUID = this.persistenceService.GetSafeFileName(DesignCollectionUUID, '_');

            var path = this.persistenceService.GetCollectionStagingPath();
            var result = Path.Combine(path, safecontext_UUID, "Design");

            Directory.CreateDirectory(result);
            return result;
        }

        /// <summary>
        /// Looks for an existing .zip and .bak in &lt;staging&gt;/&lt;UUID&gt;. For each one not
        /// found, it falls back to the sanitized name with that extension.
        /// </summary>
        private (string zippath, string bakpath) GetDesignCollectionPathForZips(string DesignCollectionUUID, string name)
        {
            name = this.persistenceService.GetSafeFileName(name, '_');
            var path = this.persistenceService.GetCollectionStagingPath();
            var result = Path.Combine(path, DesignCollectionUUID);

            Directory.CreateDirectory(result);
            var zippath = Directory.GetFiles(result).FirstOrDefault(x => x.EndsWith(".zip"));
            var baktpath = Directory.GetFiles(result).FirstOrDefault(x => x.EndsWith(".bak"));

            if (zippath == null || !File.Exists(zippath))
            {
                zippath = Path.Combine(result, $"{name}.zip");
            }

            if (baktpath == null || !File.Exists(baktpath))
            {
                baktpath = Path.Combine(result, $"{name}.bak");
            }

            return (zippath, baktpath);
        }

        /// <summary>
        /// Creates the folder before returning it, so providers can write to it at once.
        /// </summary>
        private static string GetTempFolderOnDesktop(string name)
        {
            var desktop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            var folderPath = Path.Combine(desktop, $"{name}-{Guid.NewGuid()}");
            Directory.CreateDirectory(folderPath);
            return folderPath;
        }

        /// <summary>
        /// Creates a new record that takes name, notes and code from the source and points BasedOn
        /// at the source UUID. It then copies the source's whole staging folder and computes the
        /// new record's hash. The read-only flag is not copied onto the new record.
        /// </summary>
        public async Task<DesignCollectionDTOV2> CopyDesignAsync(DesignCollectionDTOV2 design, CancellationToken cancellationToken)
        {
            var path = this.persistenceService.GetCollectionStagingPath();
            var (resultDTO, _) = await this.BackingLogic_CreateDesignCollectionNoEventAsync(x =>
            {
                x.DesignCollectionName = design.DesignCollectionName;
                x.DesignCollectionNotes = design.DesignCollectionNotes;
                x.DesignCollectionCode = design.DesignCollectionCode;
                x.DesignCollectionBasedOnCollectionUUID = design.DesignCollectionUUID;
            }, cancellationToken);
            // Throws DirectoryNotFoundException when the source folder is missing. Existing target
            // files are not overwritten.
            CopyDirectory(Path.Combine(path, design.DesignCollectionUUID), Path.Combine(path, resultDTO.DesignCollectionUUID), true);

            (resultDTO, _) = await BackingLogic_UpdatePropertiesAfterWritingAsync(resultDTO.DesignCollectionUUID, CancellationToken.None);

            // After a copy the source becomes read-only, so edits go to the copy. This step
            // raises an Update for the source; the new collection raises a Create below.
            await this.UpdateDesignCollectionAsync(design.DesignCollectionUUID, x => { x.DesignCollectionReadonly = true; }, cancellationToken);

            // Raised unconditionally, because the backing create above raises nothing itself.
            this.OnDesignCollectionChanged(resultDTO.DesignCollectionUUID, CrudOperations.Create);

            return resultDTO;

        }

        /// <summary>
        /// Copies files first, then recurses into the subdirectories listed before the destination
        /// was created. CopyTo with overwrite false throws IOException if a target file already
        /// exists.
        /// </summary>
        public void CopyDirectory(string sourceDir, string destDir, bool copySubDirs)
        {
            DirectoryInfo dir = new(sourceDir);
            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException(
                    "Source directory does not exist or could not be found: "
                    + sourceDir);
            }
            DirectoryInfo[] dirs = dir.GetDirectories();

            // If the destination directory doesn't exist, create it.       
            if (!Directory.Exists(destDir))
            {
                Directory.CreateDirectory(destDir);
            }

            // Get the files in the directory and copy them to the new location.
            FileInfo[] files = dir.GetFiles();
            foreach (FileInfo file in files)
            {
                string temppath = Path.Combine(destDir, file.Name);
                file.CopyTo(temppath, false);
            }

            // If copying subdirectories, copy them and their contents to new location.
            if (copySubDirs)
            {
                foreach (DirectoryInfo subdir in dirs)
                {
                    string temppath = Path.Combine(destDir, subdir.Name);
                    CopyDirectory(subdir.FullName, temppath, copySubDirs);
                }
            }
        }

        /// <summary>
        /// Loads the design from the stream before any record exists, so a zip that fails to load
        /// leaves the database untouched. It then creates the record, defaults a blank name to
        /// ZIPName and a blank code to DesignCollectionCodeInitialValue, writes the files, marks
        /// the collection read-only, computes the hash, and raises one Create.
        /// </summary>
        public async Task<DesignCollectionDTOV2> CreateDesignCollectionFromZipAsync(Stream ZIPStream, string ZIPName, Action<IDesignCollectionUpdateV2> updateaction, CancellationToken cancellationToken)
        {
            var zipfileROProvider = ZipArchiveFileSystemProvider.Create(ZIPStream, serviceProvider);
            var zipdesign = await DesignHelpers.LoadAsync(serviceProvider.GetRequiredService<ILoggerFactory>(), zipfileROProvider);


            var (resultDTO, _) = await BackingLogic_CreateDesignCollectionNoEventAsync(updateaction, cancellationToken);

            if (string.IsNullOrWhiteSpace(resultDTO.DesignCollectionName))
            {
                (resultDTO, _) = await BackingLogic_UpdateDesignCollectionNoEventsAsync(resultDTO.DesignCollectionUUID, x => { x.DesignCollectionName = ZIPName; }, cancellationToken);
            }

            if (string.IsNullOrWhiteSpace(resultDTO.DesignCollectionCode))
            {
                (resultDTO, _) = await BackingLogic_UpdateDesignCollectionNoEventsAsync(resultDTO.DesignCollectionUUID, x => { x.DesignCollectionCode = this.DesignCollectionCodeInitialValue; }, cancellationToken);
            }

            // Must come before the read-only update, because GetWriteProviderAsync throws for
            // read-only collections.
            using (var rwprovider = await GetWriteProviderAsync(resultDTO.DesignCollectionUUID, CancellationToken.None))
            {
                await DesignHelpers.SaveCopyAsync(zipdesign, rwprovider);
            }

            // zip only READONLY
            await BackingLogic_UpdateDesignCollectionNoEventsAsync(resultDTO.DesignCollectionUUID, x => { x.DesignCollectionReadonly = true; }, cancellationToken);

            (resultDTO, _) = await BackingLogic_UpdatePropertiesAfterWritingAsync(resultDTO.DesignCollectionUUID, CancellationToken.None);

            this.OnDesignCollectionChanged(resultDTO.DesignCollectionUUID, CrudOperations.Create);

            return resultDTO;

        }

        /// <summary>
        /// Returns the first collection whose stored hash equals the given one, or null.
        /// DesignHashNotSupportedException also yields null, and any other exception propagates.
        /// </summary>
        public async Task<DesignCollectionDTOV2?> GetExistingDesignCollectionFromHashOrDefaultAsync(string hash, CancellationToken cancellationToken)
        {
            try
            {
                using (var db = dbFactory.CreateDbContext())
                {
                    var items = await BackingLogic_GetDesignCollectionsAsync(db, x => x.DesignCollectionHash == hash, cancellationToken);
                    return items.FirstOrDefault();
                }
            }
            catch (ElitePI.DesignerV2.DesignHashNotSupportedException)
            {
                return null;
            }
        }

        // this works on a valid hashable zip
        public async Task<DesignCollectionDTOV2?> GetExistingDesignCollectionFromZipOrDefaultAsync(Stream ZIPStream, CancellationToken cancellationToken)
        {
            // Hashes the zip contents and then looks for a collection with that stored hash. A
            // design whose hash is not supported yields null instead of an exception.
            try
            {
                var tempprovider = ZipArchiveFileSystemProvider.Create(ZIPStream, serviceProvider);
                var hash = await DesignHelpers.GetHashAsync(tempprovider, cancellationToken);

                using (var db = dbFactory.CreateDbContext())
                {
                    var items = await BackingLogic_GetDesignCollectionsAsync(db, x => x.DesignCollectionHash == hash, cancellationToken);
                    return items.FirstOrDefault();
                }
            }
            catch (ElitePI.DesignerV2.DesignHashNotSupportedException)
            {
                return null;
            }
        }

        /// <summary>
        /// Loads the design from the uncompressed folder, saves it as a zip into a scoped temp
        /// file, and copies that file into a MemoryStream returned to the caller. The download name
        /// is built from the design file name, the stored hash and UpdatedUTC.
        /// </summary>
        public async Task<DownloadDesignCollectionResponseWithStream> DownloadDesignCollectionAsZipAsync(string DesignCollectionUUID, CancellationToken cancellationToken)
        {
            var filereadprov = await GetFileReadProviderAsync(DesignCollectionUUID, cancellationToken);

            // Throws EntityNotFoundException if the record is missing. The DTO supplies the hash
            // and timestamp used in the file name.
            var item = await GetDesignCollectionAsync(DesignCollectionUUID, cancellationToken);
            var org_design = await DesignHelpers.LoadAsync(loggerFactory, filereadprov, cancellationToken);

            var tempFileService = serviceProvider.GetRequiredService<ITempFileService>();

            using (var tempfile = tempFileService.CreateScopedTempFile())
            {
                // The zip provider is disposed before the file is reopened below, which completes
                // writing the archive.
                using (var tempprovider = new ZipArchiveFileSystemProvider(tempfile.FullName, loggerFactory, ZipArchiveStreamMode.Create))
                {
                    await DesignHelpers.SaveCopyAsync(org_design, tempprovider, cancellationToken, false);
                }
                var memoryStream = new MemoryStream();
                // Use FileOptions.DeleteOnClose to automatically delete the file after the final stream is closed.
                await using (var fileStream = new FileStream(tempfile.FullName, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, FileOptions.DeleteOnClose))
                {
                    // Copies the whole file into memory so the returned stream does not depend on
                    // the temp file after it is deleted.
                    await fileStream.CopyToAsync(memoryStream, cancellationToken);
                }

                // Rewound so readers start at the first byte of the zip.
                memoryStream.Position = 0;
                // The round-trip "o" format contains colons, so every ':' in the name becomes '_'.
                var fileName = $"{Path.GetFileNameWithoutExtension(org_design.FileName)}-Hash({item.DesignCollectionHash})@({item.UpdatedUTC:o}).zip".Replace(":", "_");

                var result = new DownloadDesignCollectionResponseWithStream(memoryStream, fileName);

                return result;
            }

        }

        /// <summary>
        /// Returns name, code and UUID for the requested collections in one query, with Contains
        /// translated into an IN filter. Unknown UUIDs are simply absent, and an empty input gives
        /// an empty array. A null array throws ArgumentNullException.
        /// </summary>
        public async Task<DesignCollectionMiniDTOV2[]> GetDesignCollectionMiniDTOs(string[] designUUIDS, CancellationToken cancellationToken)
        {

            ArgumentNullException.ThrowIfNull(designUUIDS, nameof(designUUIDS));

            DesignCollectionMiniDTOV2[] ret = [];

            using (var db = dbFactory.CreateDbContext())
            {
                // No OrderBy is applied, so the order of the results is whatever the database
                // returns, not the order of the input array.
                ret = await db.DesignCollections
                    .Where(d => designUUIDS.Contains(d.DesignCollectionUUID))
                    .Select(d => new DesignCollectionMiniDTOV2()
                    {
                        DesignCollectionCode = d.DesignCollectionCode,
                        DesignCollectionName = d.DesignCollectionName,
                        DesignCollectionUUID = d.DesignCollectionUUID,
                    })
                    .ToArrayAsync();

            }

            return ret;

        }



    }
}
