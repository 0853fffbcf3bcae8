/*
 * Manages subscription records stored through the device-model database and reports changes to
 * them through throttled async events. Each public operation opens its own short-lived database
 * context and resolves which devices and device groups belong to each subscription. A device uses
 * its own subscription, then its group's, then the system default. Writes apply a caller-supplied
 * update action to the tracked entity through ApplyUpdateFunction, save, and reload the result as
 * a DTO. Change notifications are raised after the context is disposed, are batched by the
 * throttled handlers, and are also forwarded as a plain SomethingChanged signal.
 */
using ZenroRo.Core.Tools.AsyncEvent;
using ZenroRo.Core.Tools.AsyncEventWithThrottle;
using ZenroRo.Core.Tools.Collections;
using ZenroRo.Elite.TotalClient.Abstractions.CommonV2;
using ZenroRo.Elite.TotalClient.Abstractions.ElitePlus.LiveData;
using ZenroRo.Elite.TotalClient.Abstractions.SubscriptionsV2;
using ZenroRo.Elite.TotalClient.DAL.DeviceModel;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
namespace ZenroRo.Elite.TotalClient.SubscriptionsV2
{
    internal partial class SubscriptionServiceV2 : ISubscriptionServiceV2, ISimpleRefreshEvent, ISubscriptionEventPublisherServiceV2, IDisposable
    {
        /// <summary>
        /// Set by the first Dispose call so that later calls do not dispose the throttled handlers
        /// twice.
        /// </summary>
        bool disposedValue;

        /// <summary>
        /// Batches subscription change notifications; the merge function given in the constructor
        /// joins every queued array into one before subscribers are called.
        /// </summary>
        readonly AsyncEventHandlerWithThrottle<SubscriptionChangedEventArgDTO[], SubscriptionChangedEventArgDTO[]> asyncEventHandlerSubscriptionChanged;
        readonly AsyncEventHandlerWithThrottle<SubscriptionMembershipChangedEventArgDTO[], SubscriptionMembershipChangedEventArgDTO[]> asyncEventHandlerSubscriptionMembershipChanged;

        private readonly IServiceProvider serviceProvider;
        private readonly ILogger logger;
        IDbContextFactory<DeviceModelContext> dbFactory;

        public event ZenroRo.Core.Tools.AsyncEvent.AsyncEventHandler<SubscriptionChangedEventArgDTO[]> SubscriptionChanged
        {
            add { asyncEventHandlerSubscriptionChanged.Event += value; }
            remove { asyncEventHandlerSubscriptionChanged.Event -= value; }
        }

        public event ZenroRo.Core.Tools.AsyncEvent.AsyncEventHandler<SubscriptionMembershipChangedEventArgDTO[]> SubscriptionMembershipChanged
        {
            add { asyncEventHandlerSubscriptionMembershipChanged.Event += value; }
            remove { asyncEventHandlerSubscriptionMembershipChanged.Event -= value; }
        }

        public SubscriptionServiceV2(ILogger<SubscriptionServiceV2> logger, IServiceProvider serviceProvider)
        {
            _ = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
            this.serviceProvider = serviceProvider;
            this.logger = logger;
            dbFactory = serviceProvider.GetRequiredService<IDbContextFactory<DeviceModelContext>>();

            // The merge lambda flattens the batched arrays in order, so two raises of [A] and [B,
            // C] reach subscribers as [A, B, C].
            asyncEventHandlerSubscriptionChanged = new AsyncEventHandlerWithThrottle<SubscriptionChangedEventArgDTO[], SubscriptionChangedEventArgDTO[]>(a =>
            {
                return a.SelectMany(y => y.Select(x => x)).ToArray();
            }, TimeSpan.FromSeconds(1));

            asyncEventHandlerSubscriptionMembershipChanged = new AsyncEventHandlerWithThrottle<SubscriptionMembershipChangedEventArgDTO[], SubscriptionMembershipChangedEventArgDTO[]>(a =>
            {
                return a.SelectMany(y => y.Select(x => x)).ToArray();
            }, TimeSpan.FromSeconds(1));

            // Subscribing to its own events makes every delivered batch also raise
            // SomethingChanged, for listeners that only need to know that something changed.
            SubscriptionChanged += ForwardSubscriptionChangedAsync;
            SubscriptionMembershipChanged += ForwardSubscriptionMembershipChangedAsync;
        }
        public event ZenroRo.Core.Tools.AsyncEvent.AsyncEventHandler SomethingChanged;

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    asyncEventHandlerSubscriptionChanged?.Dispose();
                    asyncEventHandlerSubscriptionMembershipChanged?.Dispose();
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
        /// Starts both flushes before awaiting either, so both pending batches are delivered
        /// concurrently rather than one after the other.
        /// </summary>
        public async Task FlushAsync(CancellationToken none)
        {
            Task t1 = asyncEventHandlerSubscriptionChanged.FlushAsync();
            Task t2 = asyncEventHandlerSubscriptionMembershipChanged.FlushAsync();
            await Task.WhenAll(t1, t2);
        }
        /// <summary>
        /// Wraps a single change in a one-element array so it is batched with any other pending
        /// changes.
        /// </summary>
        public void OnSubscriptionChanged(string SubscriptionUUID, CrudOperations crud)
        {
            asyncEventHandlerSubscriptionChanged.Raise([new SubscriptionChangedEventArgDTO(SubscriptionUUID, crud)]);
        }
        public void OnSubscriptionMembershipChanged(SubscriptionMembershipChangedEventArgDTO[] items)
        {
            asyncEventHandlerSubscriptionMembershipChanged.Raise(items);
        }
        public void OnSubscriptionChanged(SubscriptionChangedEventArgDTO[] items, bool WithParentUpdate)
        {
            asyncEventHandlerSubscriptionChanged.Raise(items);
        }
        /// <summary>
        /// The new entity gets a fresh GUID string as its key before the update action runs;
        /// because ApplyUpdateFunction exposes a SubscriptionUUID setter, the action can still
        /// replace it.
        /// </summary>
        public async Task<SubscriptionDTOV2> CreateSubscriptionAsync(Action<ISubscriptionUpdateV2> updateaction, CancellationToken cancellationToken)
        {
            int savechangescount = 0;
            SubscriptionDTOV2? result;
            using (var db = dbFactory.CreateDbContext())
            {
                SubscriptionDALV2 item = new SubscriptionDALV2()
                {
                    SubscriptionUUID = Guid.NewGuid().ToString()
                };
                var dbentity = db.Subscriptions.Add(item);

                ApplyUpdateFunction.UpdateWith(dbentity.Entity, updateaction);
                // The save must come before the reload below, because the device and group maps
                // are built from database queries and would not see an unsaved entity.
                savechangescount = await db.SaveChangesAsync(cancellationToken);

                // The DTO is read before the single-default step below runs, so it reflects the
                // state right after the save.
                result = await GetOneOrDefault(db, dbentity.Entity.SubscriptionUUID, cancellationToken);
                ArgumentNullException.ThrowIfNull(result);
                if (dbentity.Entity.SubscriptionIsDefault == true)
                {
                    await SubscriptionsForceOnlyOneDefaultExecute(db, dbentity.Entity.SubscriptionUUID, cancellationToken);
                }
            }

            // The insert event is raised only when the save wrote rows, and only after the context
            // has been disposed.
            if (savechangescount > 0)
            {
                OnSubscriptionChanged(result.SubscriptionUUID, CrudOperations.Insert);
            }

            return result;
        }

        /// <summary>
        /// Returns null when no subscription has this key. Otherwise it attaches member devices and
        /// groups taken from maps built over all devices and groups. Indexing an ILookup with a key
        /// it lacks gives an empty sequence, so a subscription with no members gets empty arrays
        /// rather than an error.
        /// </summary>
        private async Task<SubscriptionDTOV2?> GetOneOrDefault(DeviceModelContext db, string SubscriptionUUID, CancellationToken cancellationToken)
        {
            var item = await db.Subscriptions.FindAsync([SubscriptionUUID], cancellationToken);
            if (item == null)
            {
                return null;
            }

            var devices = (await GetDeviceSubscriptionsMapAsync(db, (x => true), (x => true), cancellationToken))[SubscriptionUUID].ToArray();
            var groups = (await GetDeviceGroupSubscriptionsMapAsync(db, (x => true), cancellationToken))[SubscriptionUUID].ToArray();

            return Map(item, devices, groups);
        }

        /// <summary>
        /// Maps each subscription UUID to the devices that resolve to it, filtered by both
        /// predicates. A device's own subscription wins, then its group's, then the system default.
        /// For example, a device with no subscription in group G, where G points to S1, is listed
        /// under S1. Devices that resolve to null are left out.
        /// </summary>
        private async Task<ILookup<string, string>> GetDeviceSubscriptionsMapAsync(
            DeviceModelContext db,
            System.Linq.Expressions.Expression<Func<DeviceDALV2, bool>> predicateDevice,
            System.Linq.Expressions.Expression<Func<DeviceGroupDALV2, bool>> predicateGroup,
            CancellationToken cancellationToken)
        {
            // Read through a separate context, so this sees only saved data, not pending changes
            // in db.
            var systemdefaultsubscriptionUUID = await GetDefaultSubscriptionUUIDOrDefaultAsync(cancellationToken);

            // Inverted so the lookup is keyed by group UUID and gives that group's resolved
            // subscription.
            var grouplookup = await GetDeviceGroupSubscriptionsMapAsync(db, predicateGroup, cancellationToken, true);

            // Only the three columns are fetched from the database; the fallback chain runs in
            // memory after ToArrayAsync because it reads the in-memory group lookup.
            var devicelookup = (await db.DisplayDevices.Where(predicateDevice).Select(x => new { x.SubscriptionUUID, x.DeviceUUID, x.DeviceGroupUUID })
                    .ToArrayAsync(cancellationToken))
                        .Select(x => new
                        {
                            x.SubscriptionUUID,
                            x.DeviceUUID,
                            x.DeviceGroupUUID
                        })
                        .Select(x => new { DeviceUUID = x.DeviceUUID, SubscriptionUUID = x.SubscriptionUUID ?? grouplookup[x.DeviceGroupUUID].FirstOrDefault() ?? systemdefaultsubscriptionUUID }).ToArray();

            return devicelookup.Where(x => x.SubscriptionUUID != null).ToLookup(x => x.SubscriptionUUID, x => x.DeviceUUID);
        }

        /// <summary>
        /// Builds a lookup between subscriptions and device groups, where a group without its own
        /// subscription takes the system default. By default it is keyed by subscription UUID with
        /// group UUIDs as values; inverseKeyValue swaps this to group UUID to subscription UUID,
        /// which the device map uses for its fallback.
        /// </summary>
        private async Task<ILookup<string, string>> GetDeviceGroupSubscriptionsMapAsync(
            DeviceModelContext db,
            System.Linq.Expressions.Expression<Func<DeviceGroupDALV2, bool>> predicate,
            CancellationToken cancellationToken,
            bool inverseKeyValue = false)
        {
            var systemdefaultsubscriptionUUID = await GetDefaultSubscriptionUUIDOrDefaultAsync(cancellationToken);

            var grouplookup = (await db.DeviceGroups.Where(predicate).Select(x => new { x.SubscriptionUUID, x.DeviceGroupUUID })
                .ToArrayAsync(cancellationToken))
                .Select(x => new { x.SubscriptionUUID, x.DeviceGroupUUID }).ToArray();

            // The fallback chain is the group's own subscription, then the system default, then an
            // empty string.
            var groupassignments = grouplookup.Select(x => new { DeviceGroupUUID = x.DeviceGroupUUID, SubscriptionUUID = x.SubscriptionUUID ?? systemdefaultsubscriptionUUID ?? string.Empty }).ToArray();
            if (inverseKeyValue)
            {
                return groupassignments.Where(x => x.SubscriptionUUID != null).ToLookup(x => x.DeviceGroupUUID, x => x.SubscriptionUUID);
            }
            return groupassignments.Where(x => x.SubscriptionUUID != null).ToLookup(x => x.SubscriptionUUID, x => x.DeviceGroupUUID);
        }

        /// <summary>
        /// Duplicate UUIDs are collapsed first. UUIDs that match no subscription are skipped and
        /// produce no delete event.
        /// </summary>
        public async Task RemoveSubscriptionsAsync(string[] SubscriptionUUID, CancellationToken cancellationToken)
        {
            string[] removedUUIDs = [];

            int savechangescount = 0;

            using (var db = dbFactory.CreateDbContext())
            {
                var temp = SubscriptionUUID.Distinct().ToArray();

                // Devices and groups that point at a removed subscription are cleared first, so
                // they fall back to their group or the system default instead of keeping a
                // dangling reference.
                var refitems = await db.DisplayDevices.Where(x => temp.Any(y => y == x.SubscriptionUUID)).ToArrayAsync(cancellationToken);
                foreach (var item in refitems)
                {
                    item.SubscriptionUUID = null;
                }
                var refitems2 = await db.DeviceGroups.Where(x => temp.Any(y => y == x.SubscriptionUUID)).ToArrayAsync(cancellationToken);
                foreach (var item in refitems2)
                {
                    item.SubscriptionUUID = null;
                }

                var items = await db.Subscriptions.Where(x => temp.Any(y => y == x.SubscriptionUUID)).ToArrayAsync(cancellationToken);
                // This check runs before SaveChangesAsync, so when it throws, the cleared device
                // and group references are discarded with the context and nothing is written.
                if (items.Any(x => x.SubscriptionIsDefault))
                {
                    throw new InvalidOperationException("Cannot remove the system default subscription");
                }
                removedUUIDs = items.Select(x => x.SubscriptionUUID).ToArray();
                db.Subscriptions.RemoveRange(items);
                savechangescount = await db.SaveChangesAsync(cancellationToken);
            }
            if (savechangescount > 0)
            {
                // One Delete entry per removed subscription, raised as a single batch after the
                // context is disposed.
                OnSubscriptionChanged(removedUUIDs.Select(x => new SubscriptionChangedEventArgDTO(x, CrudOperations.Delete)).ToArray(), false);
            }
        }

        /// <summary>
        /// Unlike GetOneOrDefault, a missing subscription raises EntityNotFoundException instead of
        /// returning null.
        /// </summary>
        public async Task<SubscriptionDTOV2> GetSubscriptionAsync(string SubscriptionUUID, CancellationToken cancellationToken)
        {
            using (var db = dbFactory.CreateDbContext())
            {
                var temp = await GetOneOrDefault(db, SubscriptionUUID, cancellationToken);
                return temp ?? throw new EntityNotFoundException<SubscriptionDALV2>(SubscriptionUUID);
            }
        }

        /// <summary>
        /// Returns the key of a subscription flagged as default, or null when none is flagged. It
        /// uses its own context, which both map builders depend on for their fallbacks.
        /// </summary>
        private async Task<string?> GetDefaultSubscriptionUUIDOrDefaultAsync(CancellationToken cancellationToken)
        {
            using (var db = dbFactory.CreateDbContext())
            {
                var item = await db.Subscriptions.Where(x => x.SubscriptionIsDefault)
                        .OrderBy(x => x.SubscriptionIsDisabled)
                        .OrderBy(x => x.SubscriptionUUID)
                        .Select(x => x.SubscriptionUUID)
                        .FirstOrDefaultAsync(cancellationToken);
                return item;
            }
        }

        /// <summary>
        /// Runs the same default lookup as the private helper, but on this method's own context,
        /// and then loads the full DTO with its members. It returns null when no subscription is
        /// flagged as default.
        /// </summary>
        public async Task<SubscriptionDTOV2?> GetDefaultSubscriptionOrDefaultAsync(CancellationToken cancellationToken)
        {
            using (var db = dbFactory.CreateDbContext())
            {
                var subscriptionUUID = await db.Subscriptions.Where(x => x.SubscriptionIsDefault)
                        .OrderBy(x => x.SubscriptionIsDisabled)
                        .OrderBy(x => x.SubscriptionUUID)
                        .Select(x => x.SubscriptionUUID)
                        .FirstOrDefaultAsync(cancellationToken);

                if (subscriptionUUID is null)
                {
                    return null;
                }

                return await GetOneOrDefault(db, subscriptionUUID, cancellationToken);
            }
        }

        public async Task<SubscriptionDTOV2> UpdateSubscriptionAsync(string SubscriptionUUID, Action<ISubscriptionUpdateV2> updateaction, CancellationToken cancellationToken)
        {
            int savechangescount = 0;
            SubscriptionDTOV2? result;

            using (var db = dbFactory.CreateDbContext())
            {
                var dbentity = await db.Subscriptions.FindAsync([SubscriptionUUID], cancellationToken);
                if (dbentity == null)
                {
                    throw new EntityNotFoundException<SubscriptionDALV2>(SubscriptionUUID);
                }

                // The flag is captured before the update action runs, so that clearing the default
                // flag on the current default can be detected. Setting it on another subscription
                // is still allowed.
                bool wasSystemDefault = dbentity.SubscriptionIsDefault;
                ApplyUpdateFunction.UpdateWith(dbentity, updateaction);
                if (wasSystemDefault && dbentity.SubscriptionIsDefault == false)
                {
                    // Thrown before SaveChangesAsync, so the rejected update is never persisted.
                    throw new InvalidOperationException("Cannot remove the system default from a subscription");
                }
                savechangescount = await db.SaveChangesAsync(cancellationToken);

                // Runs after the save, and only when the subscription is the default after the
                // update.
                if (dbentity.SubscriptionIsDefault == true)
                {
                    await SubscriptionsForceOnlyOneDefaultExecute(db, SubscriptionUUID, cancellationToken);
                }

                // Reloaded from the same context so the DTO includes the members resolved from the
                // saved state.
                result = await GetOneOrDefault(db, dbentity.SubscriptionUUID, cancellationToken);
                if (result == null)
                {
                    throw new EntityNotFoundException<SubscriptionDALV2>(dbentity.SubscriptionUUID);
                }
            }

            if (savechangescount > 0)
            {
                OnSubscriptionChanged(result.SubscriptionUUID, CrudOperations.Insert);
            }

            return result;
        }

        /// <summary>
        /// Builds the device and group maps once for all subscriptions and indexes them per
        /// subscription. This avoids one query per item, and subscriptions with no members get
        /// empty arrays.
        /// </summary>
        public async Task<SubscriptionDTOV2[]> GetSubscriptionsAsync(CancellationToken cancellationToken)
        {
            using (var db = dbFactory.CreateDbContext())
            {
                var item = await db.Subscriptions.ToArrayAsync(cancellationToken);

                var map = await GetDeviceSubscriptionsMapAsync(db, (x => true), (x => true), cancellationToken);
                var mapgrp = await GetDeviceGroupSubscriptionsMapAsync(db, (x => true), cancellationToken);

                return item.Select(c => Map(c, map[c.SubscriptionUUID].ToArray(), mapgrp[c.SubscriptionUUID].ToArray())).ToArray();
            }
        }

        /// <summary>
        /// The feature and tag lists are copied to new arrays, so changes to the DTO do not affect
        /// the entity.
        /// </summary>
        private SubscriptionDTOV2 Map(SubscriptionDALV2 item, string[] DeviceUUIDs, string[] DeviceGroupUUIDs)
        {
            return new SubscriptionDTOV2()
            {
                SubscriptionUUID = item.SubscriptionUUID,
                SubscriptionName = item.SubscriptionName,
                SubscriptionCode = item.SubscriptionCode,
                SubscriptionNotes = item.SubscriptionNotes,
                SubscriptionAccessToken = item.SubscriptionAccessToken,
                SubscriptionFeatures = item.SubscriptionFeatures.ToArray(),
                SubscriptionTags = item.SubscriptionTags.ToArray(),
                AddedUTC = item.AddedUTC,
                UpdatedUTC = item.UpdatedUTC,
                SubscriptionIsDefault = item.SubscriptionIsDefault,
                Devices = DeviceUUIDs,
                DeviceGroups = DeviceGroupUUIDs,
                NewsFeedType = item.NewsFeedType,
                SubscriptionIsDisabled = item.SubscriptionIsDisabled
            };
        }

        /// <summary>
        /// The batch contents are dropped; listeners to SomethingChanged receive only
        /// EventArgs.Empty.
        /// </summary>
        private Task ForwardSubscriptionChangedAsync(object sender, SubscriptionChangedEventArgDTO[] e)
        {
            return SomethingChanged.InvokeAsync(sender, EventArgs.Empty);
        }

        private Task ForwardSubscriptionMembershipChangedAsync(object sender, SubscriptionMembershipChangedEventArgDTO[] e)
        {
            return SomethingChanged.InvokeAsync(sender, EventArgs.Empty);
        }

        /// <summary>
        /// Gives the update action write-only access to one entity. Only the properties the action
        /// actually sets are changed, and changes to a tracked entity are picked up by the next
        /// SaveChangesAsync.
        /// </summary>
        public class ApplyUpdateFunction : ISubscriptionUpdateV2
        {
            SubscriptionDALV2 targetitem;

            private ApplyUpdateFunction(SubscriptionDALV2 item)
            {
                this.targetitem = item;
            }

            /// <summary>
            /// Runs the action synchronously against the given entity and returns that same entity,
            /// now changed.
            /// </summary>
            public static SubscriptionDALV2 UpdateWith(SubscriptionDALV2 item, Action<ISubscriptionUpdateV2> action)
            {
                ApplyUpdateFunction temp = new ApplyUpdateFunction(item);
                action(temp);
                return temp.targetitem;
            }

            public string SubscriptionName
            {
                set { targetitem.SubscriptionName = value; }
            }
            public string SubscriptionCode
            {
                set { targetitem.SubscriptionCode = value; }
            }
            public string SubscriptionNotes
            {
                set { targetitem.SubscriptionNotes = value; }
            }
            public string SubscriptionUUID
            {
                set { targetitem.SubscriptionUUID = value; }
            }
            public string SubscriptionAccessToken
            {
                set { targetitem.SubscriptionAccessToken = value; }
            }
            public bool SubscriptionIsDefault
            {
                set { targetitem.SubscriptionIsDefault = value; }
            }
            public bool SubscriptionIsDisabled
            {
                set { targetitem.SubscriptionIsDisabled = value; }
            }
            /// <summary>
            /// Stores a new List copy of the given values rather than the ValueList itself.
            /// </summary>
            public ValueList<string> SubscriptionFeatures
            {
                set { targetitem.SubscriptionFeatures = value.ToList(); }
            }
            public ValueList<string> SubscriptionTags
            {
                set { targetitem.SubscriptionTags = value.ToList(); }
            }
            public NewsFeedType NewsFeedType
            {
                set { targetitem.NewsFeedType = value; }
            }
        }
    }
}
