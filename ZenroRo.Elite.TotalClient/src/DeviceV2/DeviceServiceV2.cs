/*
 * Stores display devices through EF Core and turns them into DTOs, together with their uptime
 * status, screenshots, logs, subscription source and time zone. Every public method opens its own
 * short-lived context from the context factory. Writes go through write-only adapter classes that
 * apply a caller's action to a tracked entity, and then the context is saved. Reads rebuild the
 * full DTO through GetOneOrDefault or GetDevicesAsync and then Map2DTO. Successful writes raise
 * DevicesChanged through a shared throttled handler after the context is disposed, and
 * SomethingChanged follows each delivery. The time-zone table is read once from an embedded JSON
 * resource and then shared by all calls.
 */
using System.IO.Compression;
using System.Linq.Expressions;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

using ZenroRo.Core.Tools;
using ZenroRo.Core.Tools.AsyncEvent;
using ZenroRo.Core.Tools.AsyncEventWithThrottle;
using ZenroRo.Core.Tools.Collections;
using ZenroRo.Drawing.Abstractions;
using ZenroRo.Elite.Concrete.PersistenceServicesV2;
using ZenroRo.Elite.TotalClient.Abstractions.CommonV2;
using ZenroRo.Elite.TotalClient.Abstractions.Data;
using ZenroRo.Elite.TotalClient.Abstractions.DeviceV2;
using ZenroRo.Elite.TotalClient.Abstractions.ElitePlus.LiveData;
using ZenroRo.Elite.TotalClient.Abstractions.Graph;
using ZenroRo.Elite.TotalClient.Abstractions.GroupsV2;
using ZenroRo.Elite.TotalClient.Abstractions.PersistenceServicesV2;
using ZenroRo.Elite.TotalClient.Abstractions.RemoteServicesV2;
using ZenroRo.Elite.TotalClient.Abstractions.SubscriptionsV2;
using ZenroRo.Elite.TotalClient.CommonV2;
using ZenroRo.Elite.TotalClient.DAL.DeviceModel;

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using MoreLinq;
namespace ZenroRo.Elite.TotalClient.DeviceV2;

using AsyncEventHandlerDeviceDTOV2 = AsyncEventHandlerWithThrottle<DeviceChangedEventArgDTO[], DeviceChangedEventArgDTO[]>;

/// <summary>
/// Holds no per-call state of its own: the event handler, the pruners, the resolved services and
/// the lazy time-zone map are built once in the constructor, and each call creates its own context.
/// </summary>
internal class DeviceServiceV2 : IDeviceServiceV2, ISimpleRefreshEvent, IDeviceAdvancedServiceV2, IDeviceEventPublisherServiceV2, IDisposable
{
    /// <summary>
    /// Write-only adapter that applies network fields to the device entity. IP, port, physical
    /// address and gateway all go to LocalNet.
    /// </summary>
    public class ApplyUpdateFunctionWithGateway : IDeviceUpdateV2.NetworkInfoUpdateWithGatewayDALV2, IDeviceUpdateV2.NetworkInfoUpdateDALV2
    {
        /// <summary>
        /// The entity that the setters write into, which is mutated in place. UpdateWith hands back
        /// this same instance, so the caller's tracked entity carries the changes.
        /// </summary>
        protected readonly DeviceDALV2 targetitem;

        /// <summary>
        /// Protected, so the only way to obtain an instance is through UpdateWith.
        /// </summary>
        protected ApplyUpdateFunctionWithGateway(DeviceDALV2 item)
        {
            this.targetitem = item;
        }

        public string IPAddress { set => targetitem.LocalNet.IPAddress = value; }

        public ushort Port { set => targetitem.LocalNet.Port = value; }

        public string PhysicalAddress { set => targetitem.LocalNet.PhysicalAddress = value; }

        public string GatewayIPAddress { set => targetitem.LocalNet.GatewayIPAddress = value; }

        /// <summary>
        /// Wraps the entity, runs the caller's action against the wrapper, and returns the entity.
        /// The action only sees setters, so it can assign fields but can never read them back.
        /// </summary>
        public static DeviceDALV2 UpdateWith(DeviceDALV2 item, Action<IDeviceUpdateV2.NetworkInfoUpdateWithGatewayDALV2> action)
        {
            ApplyUpdateFunctionWithGateway foo = new ApplyUpdateFunctionWithGateway(item);
            action(foo);
            return foo.targetitem;
        }
    }

    /// <summary>
    /// Same pattern for the ENet network record: the address, port and physical-address setters
    /// write to EnetDevice. There is no gateway field on this path.
    /// </summary>
    public class ApplyUpdateFunctionENET : IDeviceUpdateV2.NetworkInfoUpdateDALV2
    {
        /// <summary>
        /// The entity whose EnetDevice receives the values. EnetDevice has to be non-null before
        /// any setter runs.
        /// </summary>
        protected readonly DeviceDALV2 targetitem;

        protected ApplyUpdateFunctionENET(DeviceDALV2 item)
        {
            this.targetitem = item;
        }

        public string IPAddress { set => targetitem.EnetDevice.IPAddress = value; }

        public ushort Port { set => targetitem.EnetDevice.Port = value; }

        public string PhysicalAddress { set => targetitem.EnetDevice.PhysicalAddress = value; }

        /// <summary>
        /// Builds the adapter, applies the action and returns the same entity.
        /// ApplyUpdateFunction.ENet calls it to run a nested network update in place.
        /// </summary>
        public static DeviceDALV2 UpdateWith(DeviceDALV2 item, Action<IDeviceUpdateV2.NetworkInfoUpdateDALV2> action)
        {
            ApplyUpdateFunctionENET foo = new ApplyUpdateFunctionENET(item);
            action(foo);
            return foo.targetitem;
        }
    }

    /// <summary>
    /// Main write-only update surface used by create and update. Each setter writes straight into
    /// the tracked entity, so any property the caller's action leaves unset keeps its stored value.
    /// </summary>
    public class ApplyUpdateFunction : IDeviceUpdateV2
    {
        private readonly DeviceDALV2 targetitem;

        private ApplyUpdateFunction(DeviceDALV2 item)
        {
            this.targetitem = item;
        }

        /// <summary>
        /// Applies the action to the entity and returns it. Changes become visible to the database
        /// only when the caller's context is saved afterwards.
        /// </summary>
        public static DeviceDALV2 UpdateWith(DeviceDALV2 item, Action<IDeviceUpdateV2> action)
        {
            ApplyUpdateFunction foo = new ApplyUpdateFunction(item);
            action(foo);
            return foo.targetitem;
        }

        public string DeviceName { set => targetitem.DeviceName = value; }

        public string DeviceCode { set => targetitem.DeviceCode = value; }

        public string DeviceNotes { set => targetitem.DeviceNotes = value; }

        /// <summary>
        /// Copies the incoming tags into a new list through ToList, so the entity does not hold the
        /// caller's collection.
        /// </summary>
        public ValueList<string> DeviceTags { set => targetitem.DeviceTags = value.ToList(); }

        public string? DeviceGroupUUID { set => targetitem.DeviceGroupUUID = value; }

        public string? DesignCollectionUUID { set => targetitem.DesignCollectionUUID = value; }

        /// <summary>
        /// Assigning this property runs the nested action at once against EnetDevice of the same
        /// entity. Nothing is stored for later.
        /// </summary>
        public Action<IDeviceUpdateV2.NetworkInfoUpdateDALV2> ENet { set => ApplyUpdateFunctionENET.UpdateWith(targetitem, value); }

        /// <summary>
        /// Setting LocalNet runs the nested action at once against the same entity. The action is
        /// typed for the gateway adapter, whose address, port, physical-address and gateway setters
        /// write LocalNet.
        /// </summary>
        public Action<IDeviceUpdateV2.NetworkInfoUpdateWithGatewayDALV2> LocalNet { set => ApplyUpdateFunctionWithGateway.UpdateWith(targetitem, value); }

        public string? SubscriptionUUID { set => targetitem.SubscriptionUUID = value; }

        /// <summary>
        /// The DTO's ProductVersion is stored in the entity's ProgramVersion column.
        /// </summary>
        public string? ProductVersion { set => targetitem.ProgramVersion = value; }

        public string? ExecutablePath { set => targetitem.ExecutablePath = value; }

        public string? ParamConfigFilename { set => targetitem.ParamConfigFilename = value; }

        /// <summary>
        /// Copies Height and Width into the entity's existing Resolution object rather than
        /// replacing that object, so Resolution has to be non-null.
        /// </summary>
        public ResolutionDTOV2 Resolution
        {
            set
            {
                targetitem.Resolution.Height = value.Height;
                targetitem.Resolution.Width = value.Width;
            }
        }

        /// <summary>
        /// The incoming locator code is stored as LastLocatorCode.
        /// </summary>
        public int? LocatorCode { set => targetitem.LastLocatorCode = value; }

        public string? TimeZoneID { set => targetitem.TimeZoneID = value; }
    }

    /// <summary>
    /// Subscriptions are forwarded to the throttled handler. Subscribers therefore receive the
    /// merged arrays that the handler delivers, not one call per Raise.
    /// </summary>
    public event AsyncEventHandler<DeviceChangedEventArgDTO[]> DevicesChanged
    {
        add => asyncEventHandlerDisplayDeviceChanged.Event += value;
        remove => asyncEventHandlerDisplayDeviceChanged.Event -= value;
    }

    /// <summary>
    /// Raised with EventArgs.Empty whenever DevicesChanged delivers. The constructor wires this up.
    /// </summary>
    public event AsyncEventHandler? SomethingChanged = null;

    /// <summary>
    /// Guards Dispose so the handler is disposed at most once.
    /// </summary>
    private bool disposedValue;
    /// <summary>
    /// Shared throttled handler that every write path raises into. FlushAsync and Dispose both act
    /// on it.
    /// </summary>
    private readonly AsyncEventHandlerDeviceDTOV2 asyncEventHandlerDisplayDeviceChanged;


    /// <summary>
    /// Kept so that IGraphService can be resolved when the graph is first asked for, rather than in
    /// the constructor.
    /// </summary>
    private readonly IServiceProvider serviceProvider;
    private readonly ILogger logger;
    private readonly IDbContextFactory<DeviceModelContext> dbFactory;
    private readonly IDeviceGroupEventPublisherServiceV2 devicegroupenventpub;
    private readonly ISubscriptionServiceV2 subscriptionServiceV2;
    private readonly IDrawingServiceV2 drawingServiceV2;
    private readonly IPruner pruneDeviceScreenShot;
    private readonly IPruner pruneDeviceUptimeLogs;
    private readonly IPruner pruneDeviceLogs;
    private readonly IPersistenceService persistenceService;
    private readonly IDeviceVersionServiceV2 deviceVersionServiceV2;

    public DeviceServiceV2(ILogger<DeviceServiceV2> logger, IServiceProvider serviceProvider)
    {
        this.serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
        this.logger = logger;
        this.dbFactory = serviceProvider.GetRequiredService<IDbContextFactory<DeviceModelContext>>();
        this.devicegroupenventpub = serviceProvider.GetRequiredService<IDeviceGroupEventPublisherServiceV2>();
        this.drawingServiceV2 = serviceProvider.GetRequiredService<IDrawingServiceV2>();
        this.subscriptionServiceV2 = serviceProvider.GetRequiredService<ISubscriptionServiceV2>();
        // The pruners are constructed here from the persistence options rather than resolved, so
        // this service owns its own instances.
        this.pruneDeviceScreenShot = new PruneDeviceScreenShot(logger, serviceProvider.GetRequiredService<IPersistenceService>(), serviceProvider.GetRequiredService<IOptions<PersistenceServiceOptions>>());
        this.pruneDeviceUptimeLogs = new PruneDeviceUptimeLogs(logger, serviceProvider.GetRequiredService<IOptions<PersistenceServiceOptions>>());
        this.pruneDeviceLogs = new PruneDeviceLogs(logger, serviceProvider.GetRequiredService<IOptions<PersistenceServiceOptions>>());
        this.persistenceService = serviceProvider.GetRequiredService<IPersistenceService>();
        this.deviceVersionServiceV2 = serviceProvider.GetRequiredService<IDeviceVersionServiceV2>();

        // The combine function flattens the arrays queued within a batch into one array. For
        // example, raising [A] and then [B, C] yields [A, B, C] in a single delivery. The
        // one-second span is passed to the throttle.
        asyncEventHandlerDisplayDeviceChanged = new AsyncEventHandlerDeviceDTOV2(x => x.SelectMany(y => y).ToArray(), TimeSpan.FromSeconds(1));
        // Subscribed to the throttled event, so SomethingChanged fires once per delivered batch.
        // It does not fire once per raise.
        DevicesChanged += (sender, __) => SomethingChanged.InvokeAsync(sender, EventArgs.Empty);
        // Lazy<Task> makes sure the resource is read once. Every later caller awaits the same
        // task, whether it completed or faulted. CancellationToken.None is used because the load
        // is shared rather than tied to any one caller. ToDictionary keys the map by Id, so
        // duplicate Ids in the resource make the first load throw.
        TimeZoneMapLazyTask = new(async () => (await _Hidden_GetEliteTimeZonesAsync(CancellationToken.None)).ToDictionary(x => x.Id));
    }

    protected virtual void Dispose(bool disposing)
    {
        if (!disposedValue)
        {
            if (disposing)
            {
                // Runs only on the explicit Dispose path. Pending throttled notifications belong
                // to the handler being disposed here.
                asyncEventHandlerDisplayDeviceChanged?.Dispose();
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
    /// Awaits the throttled handler's flush so that any queued batch gets delivered. The token is
    /// not passed on.
    /// </summary>
    public async Task FlushAsync(CancellationToken none)
    {
        await Task.WhenAll([
            asyncEventHandlerDisplayDeviceChanged.FlushAsync()
            ]);
    }

    /// <summary>
    /// Wraps a single id in a one-element array so it joins the same batching path as multi-device
    /// raises.
    /// </summary>
    public void OnDisplayDeviceChanged(string DisplayDeviceUUID, CrudOperations crud)
    {
        this.asyncEventHandlerDisplayDeviceChanged.Raise([new DeviceChangedEventArgDTO(DisplayDeviceUUID, crud)]);
    }

    /// <summary>
    /// Raises the given array as one entry into the throttle. WithParentUpdate is not read here.
    /// </summary>
    public void OnDisplayDevicesChanged(DeviceChangedEventArgDTO[] items, bool WithParentUpdate)
    {
        this.asyncEventHandlerDisplayDeviceChanged.Raise(items);
    }

    /// <summary>
    /// The new UUID is generated here. EnetDevice is created up front because Map2DTO throws when
    /// EnetDevice is null.
    /// </summary>
    public async Task<DeviceDTOV2> CreateDeviceAsync(Action<IDeviceUpdateV2> updateaction, CancellationToken cancellationToken)
    {
        int savechangescount = 0;
        DeviceDTOV2? result;
        using (DeviceModelContext db = this.dbFactory.CreateDbContext())
        {
            EntityEntry<DeviceDALV2> dbentity = db.DisplayDevices.Add(new DeviceDALV2
            {
                DeviceUUID = Guid.NewGuid().ToString(),
                EnetDevice = new DisplayDeviceNetworkInfoDALV2()
            });
            // The caller's action may assign a group, a network record, tags and other fields
            // before the group check below runs.
            _ = ApplyUpdateFunction.UpdateWith(dbentity.Entity, updateaction);

            // A device without a group gets the default group, which is fetched or created inside
            // the same context. Map2DTO requires the included DeviceGroup to be non-null.
            if (dbentity.Entity.DeviceGroupUUID is null)
            {
                var temp = await EntityModelHelpers.GetOrCreateDefaultGroup(db, logger, this.devicegroupenventpub, cancellationToken);
                dbentity.Entity.DeviceGroupUUID = temp.DeviceGroupUUID;
            }

            // The count is kept so that the event fires only if rows were actually written.
            savechangescount = await db.SaveChangesAsync(cancellationToken);
            // Reads the device back through the same context so the returned DTO carries the
            // group, design collection, status, screenshots and subscription source.
            result = await this.GetOneOrDefault(db, dbentity.Entity.DeviceUUID, cancellationToken);
            ArgumentNullException.ThrowIfNull(result);
        }

        // Raised after the using block, so handlers never run while this context is still open.
        if (savechangescount > 0)
        {
            this.OnDisplayDeviceChanged(result.DeviceUUID, CrudOperations.Create);
        }

        return result;
    }

    public async Task<DeviceDTOV2> GetDeviceAsync(string DisplayDeviceUUID, CancellationToken cancellationToken)
    {
        DeviceDTOV2? result;
        using DeviceModelContext db = this.dbFactory.CreateDbContext();
        {
            // A missing device surfaces as EntityNotFoundException rather than as a null result.
            result = await this.GetOneOrDefault(db, DisplayDeviceUUID, cancellationToken);
            if (result is null)
            {
                throw new EntityNotFoundException<DeviceDALV2>(DisplayDeviceUUID);
            }
        }

        return result;
    }

    /// <summary>
    /// Builds one device DTO. It loads the device with its group and design collection, the newest
    /// uptime row (which gives the current status), all screenshots newest first, and this device's
    /// entry in the subscription map. Returns null when no device row matches.
    /// </summary>
    private async Task<DeviceDTOV2?> GetOneOrDefault(DeviceModelContext db, string DisplayDeviceUUID, CancellationToken cancellationToken)
    {
        DeviceDALV2? item = await db.DisplayDevices
            .Include(x => x.DeviceGroup)
            .Include(x => x.DesignCollection)
            .Where(x => x.DeviceUUID == DisplayDeviceUUID)
            .FirstOrDefaultAsync(cancellationToken);

        // Only the most recent uptime row matters, because its Status and When become DeviceStatus
        // and DeviceStatusSinceUTC.
        DeviceUptimeLogDALV2? uptime = await db.DeviceUptimeLogs
                .Where(x => x.DeviceUUID == DisplayDeviceUUID)
                .OrderByDescending(x => x.When)
                .Take(1)
                .FirstOrDefaultAsync(cancellationToken);

        DeviceScreenShotDALV2[] screenshots = db.DeviceScreenShots
            .Where(x => x.DeviceUUID == DisplayDeviceUUID)
            .OrderByDescending(x => x.AddedUTC)
            .ToArray();


        // The predicate restricts the map to this one device, so the map holds at most that
        // device's key.
        IDictionary<string, SubscriptionSourceObjectDTOV2> SubSrcMap = await this.GetDeviceSubscriptionSourceObjectDTOV2MapAsync(db, x => x.DeviceUUID == DisplayDeviceUUID, cancellationToken);

        // Awaits the shared time-zone map. The mapper uses the indexer, so a TimeZoneID that is
        // absent from the map throws KeyNotFoundException inside Map2DTO.
        var lazyTzMapper = await TimeZoneMapLazyTask.Value;
        return item is null ? null : Map2DTO(item, uptime, screenshots, SubSrcMap[DisplayDeviceUUID], deviceVersionServiceV2, x => lazyTzMapper[x]);
    }

    /// <summary>
    /// Deletes every listed device that exists. Ids with no matching row are ignored and do not
    /// appear in the Delete events.
    /// </summary>
    public async Task RemoveDevicesAsync(string[] DisplayDeviceUUID, CancellationToken cancellationToken)
    {
        string[] removedUUIDs = [];
        int savechangescount = 0;
        using (DeviceModelContext db = this.dbFactory.CreateDbContext())
        {
            // Distinct stops repeated ids from yielding repeated Delete events.
            string[] temp = [.. DisplayDeviceUUID.Distinct()];

            // The Any comparison over a local array is translated into a membership test on the
            // server, so only matching rows are loaded.
            DeviceDALV2[] items = await db.DisplayDevices
                .Where(x => temp.Any(y => y == x.DeviceUUID))
                .ToArrayAsync(cancellationToken);

            // Captured before removal so the events list exactly the rows that were deleted.
            removedUUIDs = items.Select(x => x.DeviceUUID).ToArray();

            db.DisplayDevices.RemoveRange(items);

            savechangescount = await db.SaveChangesAsync(cancellationToken);
        }

        // An empty or fully unmatched input saves nothing, so no event is raised.
        if (savechangescount > 0)
        {
            this.OnDisplayDevicesChanged(removedUUIDs.Select(x => new DeviceChangedEventArgDTO(x, CrudOperations.Delete)).ToArray(), WithParentUpdate: false);
        }
    }

    public async Task<DeviceDTOV2> GetDisplayDeviceAsync(string DisplayDeviceUUID, CancellationToken cancellationToken)
    {
        using DeviceModelContext db = this.dbFactory.CreateDbContext();
        // The lookup is the same as in GetDeviceAsync. A null result becomes
        // EntityNotFoundException.
        DeviceDTOV2? temp = await this.GetOneOrDefault(db, DisplayDeviceUUID, cancellationToken);
        return temp ?? throw new EntityNotFoundException<DeviceDALV2>(DisplayDeviceUUID);
    }

    public async Task<DeviceDTOV2> PushDeviceStatusAsync(string DisplayDeviceUUID, DeviceStatusV2 deviceStatusV2, CancellationToken cancellationToken)
    {
        bool send_events = false;
        // The named members map one to one. Any other value is cast across by its number if the
        // DAL enum defines that number, and otherwise throws.
        DeviceStatusDALV2 deviceStatusDal = deviceStatusV2 switch
        {
            DeviceStatusV2.Offline => DeviceStatusDALV2.Offline,
            DeviceStatusV2.Online => DeviceStatusDALV2.Online,
            DeviceStatusV2.Stale => DeviceStatusDALV2.Stale,
            _ when Enum.IsDefined((DeviceStatusDALV2)deviceStatusV2) => (DeviceStatusDALV2)deviceStatusV2,
            _ => throw new ArgumentOutOfRangeException()
        };

        int savechangescount = 0;
        DeviceDTOV2? result;

        using (DeviceModelContext db = this.dbFactory.CreateDbContext())
        {
            // The newest log row per device acts as the current status. The table records changes
            // of status rather than every report.
            DeviceUptimeLogDALV2? item = await db.DeviceUptimeLogs
                .Where(x => x.DeviceUUID == DisplayDeviceUUID)
                .OrderByDescending(x => x.When)
                .FirstOrDefaultAsync(cancellationToken);

            // A new row and an event only happen when the status differs from the newest row, or
            // when there is no row yet. For example, newest Online and a push of Online only moves
            // UpdatedUTC and raises no event, while a push of Offline adds a row dated now and
            // raises an event.
            if (item is null || item.Status != deviceStatusDal)
            {
                _ = db.DeviceUptimeLogs.Add(new DeviceUptimeLogDALV2 { DeviceUUID = DisplayDeviceUUID, Status = deviceStatusDal, When = DateTime.UtcNow });
                send_events = true;
            }
            else
            {
                item.UpdatedUTC = DateTime.UtcNow;
            }

            savechangescount = await db.SaveChangesAsync(cancellationToken);
            // Pruning runs after the save, so the row just written is already in the table when
            // the pruner trims it.
            await this.pruneDeviceUptimeLogs.PruneAsync(db, cancellationToken);

            // Rebuilt after pruning, so the returned DTO reflects the status that was just stored.
            result = await this.GetOneOrDefault(db, DisplayDeviceUUID, cancellationToken);
            ArgumentNullException.ThrowIfNull(result);
        }

        // Both conditions are needed, because the UpdatedUTC-only path still saves a row and gives
        // a positive count.
        if (send_events && savechangescount > 0)
        {
            this.OnDisplayDeviceChanged(result.DeviceUUID, CrudOperations.Create);
        }

        return result;
    }

    public async Task<DeviceDTOV2> UpdateDeviceAsync(string DisplayDeviceUUID, Action<IDeviceUpdateV2> updateaction, CancellationToken cancellationToken)
    {
        int savechangescount = 0;
        DeviceDTOV2? result;
        using (DeviceModelContext db = this.dbFactory.CreateDbContext())
        {
            // FindAsync looks the entity up by its primary-key value and returns an entity the
            // context tracks, so the adapter's writes are picked up by SaveChangesAsync.
            DeviceDALV2? dbentity = await db.DisplayDevices.FindAsync([DisplayDeviceUUID], cancellationToken);
            if (dbentity is null)
            {
                throw new EntityNotFoundException<DeviceDALV2>(DisplayDeviceUUID);
            }
            // Only the properties the action assigns are changed.
            _ = ApplyUpdateFunction.UpdateWith(dbentity, updateaction);
            // EF counts only the entities it saw as modified, so an action that assigns nothing
            // gives 0 and raises no event.
            savechangescount = await db.SaveChangesAsync(cancellationToken);
            result = await this.GetOneOrDefault(db, dbentity.DeviceUUID, cancellationToken);
            if (result is null)
            {
                throw new EntityNotFoundException<DeviceDALV2>(DisplayDeviceUUID);
            }
        }

        if (savechangescount > 0)
        {
            this.OnDisplayDeviceChanged(DisplayDeviceUUID, CrudOperations.Create);
        }

        return result;
    }

    /// <summary>
    /// Builds DTOs for every device using a few bulk queries rather than one query per device. Each
    /// row is then joined in memory through lookups keyed by DeviceUUID.
    /// </summary>
    public async Task<DeviceDTOV2[]> GetDevicesAsync(CancellationToken cancellationToken)
    {
        DeviceDALV2[] results;
        // Awaited before the context opens, so the first call loads the resource before any
        // database work starts.
        var lazyTzMapper = await TimeZoneMapLazyTask.Value;
        using (DeviceModelContext db = this.dbFactory.CreateDbContext())
        {
            results = await db.DisplayDevices
                .Include(x => x.DeviceGroup)
                .Include(x => x.DesignCollection)
                .ToArrayAsync(cancellationToken);

            // Groups uptime rows per device and keeps the newest of each, giving one
            // current-status row per device UUID.
            var lk = db.DeviceUptimeLogs
                .GroupBy(x => x.DeviceUUID, x => x)
                .Select(x =>
                    x.OrderByDescending(x => x.When)
                        .First()
                )
                .ToArray()
                .ToLookup(x => x.DeviceUUID, x => x);


            // All screenshots are loaded and grouped by device. Each group is sorted newest first
            // below, which matches the order GetOneOrDefault uses.
            var lkss =
                (await db.DeviceScreenShots.ToArrayAsync(cancellationToken))
                .ToLookup(x => x.DeviceUUID, x => x);

            // The always-true predicate makes the map cover every device returned by the first
            // query.
            var SubSrcMap = await this.GetDeviceSubscriptionSourceObjectDTOV2MapAsync(db, x => true, cancellationToken);
            // A lookup yields an empty sequence for a key it lacks. A device with no uptime rows
            // therefore gets a null uptime, which Map2DTO reports as Offline, and a device with no
            // screenshots gets an empty array.
            return results.Select(x =>
                DeviceServiceV2.Map2DTO(
                    x,
                    lk[x.DeviceUUID].FirstOrDefault(),
                    lkss[x.DeviceUUID].OrderByDescending(x => x.AddedUTC).ToArray(),
                    SubSrcMap[x.DeviceUUID],
                    this.deviceVersionServiceV2,
                    x => lazyTzMapper[x]))
            .ToArray();
        }
    }

    /// <summary>
    /// Returns each matching device's effective subscription, keyed by DeviceUUID. The device's own
    /// subscription wins, then its group's subscription, then the system default.
    /// </summary>
    private async Task<IDictionary<string, SubscriptionSourceObjectDTOV2>> GetDeviceSubscriptionSourceObjectDTOV2MapAsync(DeviceModelContext db, Expression<Func<DeviceDALV2, bool>> predicate, CancellationToken cancellationToken)
    {
        // Fetched once per call. It may be null when no default subscription exists.
        SubscriptionDTOV2? systemdefaultsubscription = await this.subscriptionServiceV2.GetDefaultSubscriptionOrDefaultAsync(cancellationToken);

        // Only groups that have a SubscriptionUUID enter the dictionary. Membership of a device's
        // group in it therefore decides between group inheritance and the system default.
        var validgroupsubscriptions = (await db.DeviceGroups.Select(x => new
        {
            x.SubscriptionUUID,
            x.DeviceGroupUUID,
            x.Subscription.SubscriptionName,
            x.Subscription.SubscriptionCode
        })
            .ToArrayAsync(cancellationToken))
            .Where(x => x.SubscriptionUUID is not null)
            .ToDictionary(x => x.DeviceGroupUUID, x => (x.SubscriptionUUID, x.SubscriptionName, x.SubscriptionCode));

        // The first projection records whether the device has its own subscription. A UUID that is
        // null or whitespace counts as none, leaving DeviceUUID null and the device flag false.
        var temp = (await db.DisplayDevices
            .Where(predicate)
            .Select(x => new
            {
                x.SubscriptionUUID,
                x.DeviceUUID,
                x.DeviceGroupUUID,
                x.Subscription!.SubscriptionName,
                x.Subscription.SubscriptionCode
            })
            .ToArrayAsync(cancellationToken))
            .Select(x => new
            {
                x.DeviceUUID,
                x.DeviceGroupUUID,
                result = new SubscriptionSourceObjectDTOV2
                {
                    SubscriptionUUID = x.SubscriptionUUID ?? string.Empty,
                    SubscriptionName = x.SubscriptionName,
                    SubscriptionCode = x.SubscriptionCode,

                    DeviceUUID = string.IsNullOrWhiteSpace(x.SubscriptionUUID) ? null : x.DeviceUUID,
                    SubscriptionIsInheritedFromDevice = !string.IsNullOrWhiteSpace(x.SubscriptionUUID),

                    DeviceGroupUUID = null,
                    SubscriptionIsDefault = false,
                    SubscriptionIsInheritedFromDeviceGroup = false
                }
            })

            .Select(x =>
            {
                // Starts from the device-level result. Record copies made with `with` replace this
                // value only when the device has no subscription of its own.
                var tttemp = x.result;
                if (!x.result.SubscriptionIsInheritedFromDevice)
                {

                    // With no group subscription, the device falls back to the default. If no
                    // default exists, SubscriptionIsDefault stays false, SubscriptionUUID becomes
                    // null, and the name and code become empty.
                    if (!validgroupsubscriptions.ContainsKey(x.DeviceGroupUUID))
                    {
                        // inherit system default indicator
                        tttemp = x.result with
                        {
                            SubscriptionIsDefault = systemdefaultsubscription != null,
                            SubscriptionUUID = systemdefaultsubscription?.SubscriptionUUID,
                            SubscriptionName = systemdefaultsubscription?.SubscriptionName ?? string.Empty,
                            SubscriptionCode = systemdefaultsubscription?.SubscriptionCode ?? string.Empty
                        };
                    }
                    else
                    {
                        // inherit parent indicator
                        tttemp = x.result with
                        {
                            SubscriptionName = validgroupsubscriptions[x.DeviceGroupUUID].SubscriptionName,
                            SubscriptionCode = validgroupsubscriptions[x.DeviceGroupUUID].SubscriptionCode,
                            DeviceGroupUUID = x.DeviceGroupUUID,
                            SubscriptionUUID = validgroupsubscriptions[x.DeviceGroupUUID].SubscriptionUUID!,
                            SubscriptionIsInheritedFromDeviceGroup = true
                        };
                    }

                }

                return new
                {
                    x.DeviceUUID,
                    result = tttemp
                };
            })
            .ToArray();


        // Keyed by DeviceUUID so callers can index the map by a device's UUID.
        return temp.ToDictionary(x => x.DeviceUUID, x => x.result);
    }


    /// <summary>
    /// Combines the entity and its related data into the DTO. It throws when the screenshots,
    /// subscription source, item, EnetDevice or DeviceGroup is null. It uses the newest uptime row
    /// for the status, the version service for the update flags, and the mapper for the time zone.
    /// </summary>
    private static DeviceDTOV2 Map2DTO(DeviceDALV2 item, DeviceUptimeLogDALV2? uptime, DeviceScreenShotDALV2[] screenshots, SubscriptionSourceObjectDTOV2 subscriptionSource, IDeviceVersionServiceV2 deviceVersionServiceV2, Func<string, TimeZoneDTO> timeZoneMapperFunc)
    {
        if (screenshots is null)
        {
            throw new ArgumentNullException(nameof(screenshots));
        }

        if (subscriptionSource is null)
        {
            throw new ArgumentNullException(nameof(subscriptionSource));
        }

        ArgumentNullException.ThrowIfNull(item, nameof(item));
        ArgumentNullException.ThrowIfNull(item.EnetDevice, nameof(item.EnetDevice));
        ArgumentNullException.ThrowIfNull(item.DeviceGroup, nameof(item.DeviceGroup));

        // Null when the device has no uptime rows. The status below then falls back to Offline.
        var deviceStatusSinceUTC = uptime?.When;
        // The named members map one to one. Other values are cast across by their number if the
        // DTO enum defines them, and otherwise throw.
        DeviceStatusV2 deviceStatus = (uptime?.Status ?? DeviceStatusDALV2.Offline) switch
        {
            DeviceStatusDALV2.Online => DeviceStatusV2.Online,
            DeviceStatusDALV2.Offline => DeviceStatusV2.Offline,
            DeviceStatusDALV2.Stale => DeviceStatusV2.Stale,
            var other when Enum.IsDefined((DeviceStatusV2)other) => (DeviceStatusV2)other,
            _ => throw new ArgumentOutOfRangeException(paramName: nameof(uptime.Status), actualValue: uptime?.Status, message: nameof(uptime.Status))
        };

        // Keeps the order the caller passed in, which is newest first in both callers.
        string[] scrnshuuids = screenshots is null ? [] : [.. screenshots.Select(s => s.DeviceScreenShotUUID)];
        scrnshuuids ??= [];
        // Both flags come from the version service for the stored ProgramVersion, which may be
        // null.
        var (isUpdateAvailable, IsUnsupportedVersion) = deviceVersionServiceV2.GetUpdateStatus(item.ProgramVersion);

        // A device with no TimeZoneID gets a DTO whose fields are all empty strings, and the
        // mapper is not called.
        var timeZoneInfo = item.TimeZoneID is null ? new TimeZoneDTO { DaylightName = string.Empty, DisplayName = string.Empty, Id = string.Empty, StandardName = string.Empty } : timeZoneMapperFunc(item.TimeZoneID);

        return new()
        {
            DeviceUUID = item.DeviceUUID,
            DeviceName = item.DeviceName,
            DeviceCode = item.DeviceCode,
            DeviceNotes = item.DeviceNotes,
            AddedUTC = item.AddedUTC,
            UpdatedUTC = item.UpdatedUTC,
            DeviceTags = item.DeviceTags,

            DeviceGroupUUID = item.DeviceGroupUUID,

            Resolution = ResolutionFactory.Create(item.Resolution?.Width ?? 0, item.Resolution?.Height ?? 0),
            DesignCollectionUUID = item.DesignCollectionUUID,
            DesignCollectionMiniDTOV2 = new Abstractions.DesignCollectionsV2.DesignCollectionMiniDTOV2 { DesignCollectionUUID = item.DesignCollectionUUID, DesignCollectionName = item.DesignCollection?.DesignCollectionName ?? string.Empty, DesignCollectionCode = item.DesignCollection?.DesignCollectionCode ?? string.Empty },
            ENet = new Device_NetworkDTOV2 { IPAddress = item.EnetDevice.IPAddress ?? string.Empty, PhysicalAddress = item.EnetDevice.PhysicalAddress ?? string.Empty, Port = item.EnetDevice.Port },
            LocalNet = new Device_NetworkWithGatewayDTOV2 { IPAddress = item.LocalNet.IPAddress ?? string.Empty, PhysicalAddress = item.LocalNet.PhysicalAddress ?? string.Empty, Port = item.LocalNet.Port, GatewayIPAddress = item.LocalNet.GatewayIPAddress ?? string.Empty },
            DeviceStatus = deviceStatus,
            DeviceStatusSinceUTC = deviceStatusSinceUTC,
            DeviceGroupName = item.DeviceGroup.DeviceGroupName,
            DeviceGroupCode = item.DeviceGroup.DeviceGroupCode,
            DeviceGroupNotes = item.DeviceGroup.DeviceGroupNotes,
            DeviceGroupColor = item.DeviceGroup.DeviceGroupColor,
            DeviceScreenShotUUIDs = scrnshuuids,

            SubscriptionSource = subscriptionSource,
            OverriddenSubscriptionUUID = item.SubscriptionUUID,
            ProductVersion = item.ProgramVersion,
            ExecutablePath = item.ExecutablePath,
            ParamConfigFilename = item.ParamConfigFilename,
            IsUnsupportedVersion = IsUnsupportedVersion,
            IsUpdateAvailable = isUpdateAvailable,
            LastLocatorCode = item.LastLocatorCode,
            TimeZone = timeZoneInfo
        };
    }

    /// <summary>
    /// Returns the SHA-256 of the bytes as lowercase hex, two characters per byte, giving 64
    /// characters. For example, a byte 0x0A becomes "0a".
    /// </summary>
    static string CalculateHashString(byte[] data)
    {
        // Use the resulting hash as etag value.
        using (SHA256 sha256 = SHA256.Create())
        {
            var sha256hash = sha256.ComputeHash(data);
            StringBuilder sb = new();
            foreach (var item in sha256hash)
            {
                _ = sb.Append(item.ToString("x2"));
            }
            return sb.ToString();
        }
    }

    /// <summary>
    /// Builds the staging file path for a screenshot. The write path and the read path both call
    /// it, so the stored content type must still produce the same name later.
    /// </summary>
    string GetScreenShotPath(string DeviceScreenShotUUID, string contentType)
    {
        if (contentType is null)
        {
            throw new ArgumentNullException(nameof(contentType));
        }

        // Only content types ending in "png" are accepted: "image/png" gives the suffix "png", and
        // any other type throws.
        var suffix = contentType switch
        {
            _ when contentType.EndsWith("png") => "png",
            _ => throw new ArgumentOutOfRangeException("Unknown content type " + contentType)
        };
        // The persistence service makes the name filename-safe, with '_' passed as the replacement
        // character.
        var fileName = this.persistenceService.GetSafeFileName(DeviceScreenShotUUID + "." + suffix, '_');
        // The directory is created on every call, so the first write does not fail when the
        // directory is missing.
        Directory.CreateDirectory(this.persistenceService.GetScreenShotStagingPath());
        var file = Path.Combine(this.persistenceService.GetScreenShotStagingPath(), fileName);
        return file;
    }

    /// <summary>
    /// Saves a screenshot. The hash and pixel size are computed before the context opens. Old
    /// screenshots are pruned, the resolution is checked against the device, the bytes go to the
    /// staging file, the row is saved, and the stored values are returned.
    /// </summary>
    public async Task<PushDeviceScreenShotResponseDTOV2> PushDeviceScreenShot(string deviceUUID, string contentType, byte[] data, CancellationToken cancellationToken)
    {
        PushDeviceScreenShotResponseDTOV2 result = new();
        int savechangescount = 0;
        var hash = CalculateHashString(data);
        var res = drawingServiceV2.GetResolution(data);
        using (DeviceModelContext db = this.dbFactory.CreateDbContext())
        {
            // Pruning runs before the new row is added, so the screenshot being pushed is never
            // part of that prune.
            await pruneDeviceScreenShot.PruneAsync(db, cancellationToken);

            DeviceDALV2? device = await db.DisplayDevices.Where(x => x.DeviceUUID == deviceUUID).FirstOrDefaultAsync(cancellationToken);
            if (device is null)
            {
                throw new EntityNotFoundException<DeviceDALV2>(deviceUUID);
            }

            // A device resolution of 0x0 is treated as unknown and skips the check.
            if (!(device.Resolution.Width == 0 && device.Resolution.Height == 0))
            {
                // Compares "WxH" strings. For example, a device at 1920x1080 with a 1280x720 image
                // gives a warning log naming both sizes. The screenshot is still stored.
                var devres = $"{device.Resolution.Width}x{device.Resolution.Height}";
                var scrshotres = $"{res.Width}x{res.Height}";
                if (devres != scrshotres)
                {
                    // This writes through its own context and raises its own change event,
                    // separate from the save below.
                    await this.PushDeviceLogAsync(
                        null,
                        "Resolution Mismatch Device " + devres + " not equal to Screen Shot " + scrshotres,
                        LogLevel.Warning,
                        deviceUUID,
                        ($"It is uncommon for the screen shot resolution not to match the running design's resolution"),
                        this.logger,
                        cancellationToken);
                }
            }

            DeviceScreenShotDALV2 item = new()
            {
                DeviceUUID = deviceUUID,
                ContentType = contentType,
                DesignCollectionUUID = device.DesignCollectionUUID,
                ETag = hash,
                Hash = hash,
                Resolution = new ResolutionValueTuple { Height = res.Height, Width = res.Width }
            };
            _ = db.DeviceScreenShots.Add(item);

            // The row's UUID names the file before SaveChangesAsync runs, so the id is read from
            // the entity as constructed.
            var path = this.GetScreenShotPath(item.DeviceScreenShotUUID, item.ContentType);
            await File.WriteAllBytesAsync(path, data, cancellationToken);

            savechangescount = await db.SaveChangesAsync(cancellationToken);

            // The response copies values from the entity after the save rather than from the
            // request.
            result = result with
            {
                ContentType = item.ContentType,
                DeviceScreenShotUUID = item.DeviceScreenShotUUID,
                DesignCollectionUUID = item.DesignCollectionUUID,
                ETag = item.ETag,
                Length = item.Length,
                Resolution = ResolutionFactory.Create(item.Resolution.Width, item.Resolution.Height),
                DeviceUUID = item.DeviceUUID,
                Hash = item.Hash
            };
        }

        // The screenshot counts as a change to the device, so the device's UUID is raised with
        // Update.
        if (savechangescount > 0)
        {
            this.OnDisplayDeviceChanged(deviceUUID, CrudOperations.Update);
        }

        return result;
    }

    /// <summary>
    /// Selects devices whose effective subscription enables News. Matching devices that are Offline
    /// get a warning log entry, and only Online ones are returned. Stale devices are neither logged
    /// nor returned.
    /// </summary>
    public async Task<DevicesNeedingNewsDTOV2[]> GetDevicesNeedingNewsAsync(CancellationToken cancellationToken)
    {
        var data = await GetDevicesAsync(cancellationToken);
        // All subscriptions are loaded so that each device's effective subscription UUID can be
        // looked up in memory.
        var data2 = await this.subscriptionServiceV2.GetSubscriptionsAsync(cancellationToken);

        // find all devices with subscriptionuuids created after last_updated and epoch filter
        ILookup<string, SubscriptionDTOV2> stokenmap = data2.ToLookup(x => x.SubscriptionUUID, x => x);

        // A missing subscription UUID is looked up as an empty string, which finds nothing unless
        // some subscription has an empty UUID. The filter also drops disabled subscriptions and
        // devices on unsupported versions.
        var x = data.Select(x =>
            new
            {
                stoken = x.SubscriptionSource?.SubscriptionUUID,
                x.DeviceUUID,
                x.DeviceStatus,
                x.DeviceStatusSinceUTC,
                x.IsUnsupportedVersion,
                SubscriptionInfo = stokenmap[x.SubscriptionSource?.SubscriptionUUID ?? string.Empty].FirstOrDefault()
            }
        ).ToArray().Where(x => x.SubscriptionInfo is not null && x.SubscriptionInfo.SubscriptionFeatures.Contains(SubscriptionFeatures.News) && !x.SubscriptionInfo.SubscriptionIsDisabled && !x.IsUnsupportedVersion)
        .ToArray();

        // Each offline device gets its own log push, and each push has its own context, save and
        // change event.
        foreach (var item in x.Where(x => x.DeviceStatus == DeviceStatusV2.Offline))
        {
            await this.PushGetDeviceLogsAsync([
                        DeviceLogEntryDTOV2.CreateFrom(
                            new DeviceOfflineException(item.DeviceUUID),
                            "Offline: Skipping News",
                            LogLevel.Warning,
                            item.DeviceUUID,
                            "")
                    ],
                cancellationToken);
        }

        // The access token and feed type default to an empty string and NewsFeedType.None when
        // absent.
        return x.Where(x => x.DeviceStatus == DeviceStatusV2.Online).Select(x => new DevicesNeedingNewsDTOV2(x.DeviceUUID, x.SubscriptionInfo?.SubscriptionAccessToken ?? string.Empty, x.SubscriptionInfo?.NewsFeedType ?? NewsFeedType.None))
            .ToArray();
    }

    /// <summary>
    /// Same selection as the News method, gated on the Weather feature. It returns only the UUID
    /// and access token for Online devices.
    /// </summary>
    public async Task<DevicesNeedingWeatherDTOV2[]> GetDevicesNeedingWeatherAsync(CancellationToken cancellationToken)
    {
        var data = await GetDevicesAsync(cancellationToken);
        var data2 = await this.subscriptionServiceV2.GetSubscriptionsAsync(cancellationToken);

        // find all devices with subscriptionuuids created after last_updated and epoch filter
        ILookup<string, SubscriptionDTOV2> stokenmap = data2.ToLookup(x => x.SubscriptionUUID, x => x);
        // Projects to the effective subscription UUID, joins it against the lookup, and filters on
        // Weather, on the subscription being enabled, and on a supported version.
        var x = data.Select(d => new { stoken = d.SubscriptionSource?.SubscriptionUUID, d.DeviceUUID, d.DeviceStatus, d.DeviceStatusSinceUTC, d.IsUnsupportedVersion }).Select(x => new { x.DeviceUUID, x.DeviceStatus, x.DeviceStatusSinceUTC, x.IsUnsupportedVersion, SubscriptionInfo = stokenmap[x.stoken ?? string.Empty].FirstOrDefault() }).Where(e => e.SubscriptionInfo is not null && e.SubscriptionInfo.SubscriptionFeatures.Contains(SubscriptionFeatures.Weather) && !e.SubscriptionInfo.SubscriptionIsDisabled && !e.IsUnsupportedVersion)
        .ToArray();

        // Offline matches are logged one at a time, each through its own save and event.
        foreach (var item in x.Where(x => x.DeviceStatus == DeviceStatusV2.Offline))
        {
            await this.PushGetDeviceLogsAsync([
                        DeviceLogEntryDTOV2.CreateFrom(
                            new DeviceOfflineException(item.DeviceUUID),
                            "Offline: Skipping Weather",
                            LogLevel.Warning,
                            item.DeviceUUID,
                            "")
                    ],
                cancellationToken);
        }

        return x.Where(x => x.DeviceStatus == DeviceStatusV2.Online)
            .Select(s => new DevicesNeedingWeatherDTOV2(s.DeviceUUID, s.SubscriptionInfo.SubscriptionAccessToken ?? string.Empty)).ToArray();
    }

    /// <summary>
    /// Same selection as the News method, gated on the Stocks feature. It returns the UUID and
    /// access token for Online devices.
    /// </summary>
    public async Task<DevicesNeedingStocksDTOV2[]> GetDevicesNeedingStocksAsync(CancellationToken cancellationToken)
    {
        var data = await GetDevicesAsync(cancellationToken);
        var data2 = await this.subscriptionServiceV2.GetSubscriptionsAsync(cancellationToken);

        // find all devices with subscriptionuuids created after last_updated and epoch filter
        ILookup<string, SubscriptionDTOV2> stokenmap = data2.ToLookup(
            b => b.SubscriptionUUID,
            c => c);
        // Two projections: the first takes the effective subscription UUID, and the second joins
        // it to the subscription through the lookup.
        var x = data.Select(d => new
        {
            stoken = d.SubscriptionSource?.SubscriptionUUID,
            d.DeviceUUID,
            d.DeviceStatus,
            d.DeviceStatusSinceUTC,
            d.IsUnsupportedVersion
        })
        .Select(x => new
        {
            x.DeviceUUID,
            x.DeviceStatus,
            x.DeviceStatusSinceUTC,
            x.IsUnsupportedVersion,
            SubscriptionInfo =
            stokenmap[x.stoken ?? string.Empty].FirstOrDefault()
        })
        .Where(e => e.SubscriptionInfo is not null && e.SubscriptionInfo.SubscriptionFeatures.Contains(SubscriptionFeatures.Stocks) && !e.SubscriptionInfo.SubscriptionIsDisabled && !e.IsUnsupportedVersion)
        .ToArray();

        // Offline matches get a warning entry each. Stale matches are skipped silently.
        foreach (var item in x.Where(x => x.DeviceStatus == DeviceStatusV2.Offline))
        {
            await this.PushGetDeviceLogsAsync([
                        DeviceLogEntryDTOV2.CreateFrom(
                            new DeviceOfflineException(item.DeviceUUID),
                            "Offline: Skipping Stocks",
                            LogLevel.Warning,
                            item.DeviceUUID,
                            "")
                    ],
                cancellationToken);
        }

        return x.Where(x => x.DeviceStatus == DeviceStatusV2.Online)
            .Select(s => new DevicesNeedingStocksDTOV2(s.DeviceUUID, s.SubscriptionInfo.SubscriptionAccessToken ?? string.Empty)).ToArray();
    }

    /// <summary>
    /// Finds the screenshot row, rebuilds its staging path from the stored content type, and opens
    /// the file. The returned stream outlives the context and belongs to the caller, who must
    /// dispose it.
    /// </summary>
    public async Task<GetScreenShotResponseWithStream> GetScreenShotAsync(string DeviceScreenShotUUID, CancellationToken cancellationToken)
    {
        using DeviceModelContext db = this.dbFactory.CreateDbContext();
        DeviceScreenShotDALV2? item = await db.DeviceScreenShots.Where(x => x.DeviceScreenShotUUID == DeviceScreenShotUUID)
            .FirstOrDefaultAsync(cancellationToken);
        if (item is null)
        {
            throw new EntityNotFoundException<DeviceScreenShotDALV2>(DeviceScreenShotUUID);
        }
        // The content type is needed to rebuild the file name, so a row without one cannot be
        // served.
        ArgumentNullException.ThrowIfNull(item.ContentType);

        var path = this.GetScreenShotPath(item.DeviceScreenShotUUID, item.ContentType);
        // A row whose file is missing throws FileNotFoundException rather than returning an empty
        // stream.
        if (!File.Exists(path)) throw new FileNotFoundException("File not found " + path);
        var stream = File.OpenRead(path);
        GetScreenShotResponseWithStream response = new()
        {
            ContentType = item.ContentType,
            Stream = stream,
            ScreenShot = new()
            {
                DeviceScreenShotUUID = item.DeviceScreenShotUUID,
                DesignCollectionUUID = item.DesignCollectionUUID,
                DeviceUUID = item.DeviceUUID,
                ETag = item.ETag,
                Hash = item.Hash,
                Length = item.Length,
                Resolution = ResolutionFactory.Create(item.Resolution.Width, item.Resolution.Height)
            }
        };
        return response;
    }

    public async Task<DeviceLogEntryDTOV2[]> GetDeviceLogsAsync(string DisplayDeviceUUID, CancellationToken cancellationToken)
    {
        // Rejects null, empty and whitespace-only ids before any database work.
        if (string.IsNullOrWhiteSpace(DisplayDeviceUUID))
        {
            throw new ArgumentException($"'{nameof(DisplayDeviceUUID)}' cannot be null or whitespace.", nameof(DisplayDeviceUUID));
        }

        using DeviceModelContext db = this.dbFactory.CreateDbContext();
        // Returns the rows in the order the query yields them. No sort is applied.
        var data = await db.DeviceLogs.Where(x => x.DeviceUUID == DisplayDeviceUUID).ToArrayAsync(cancellationToken);
        return data.Select(x => new DeviceLogEntryDTOV2
        {
            DeviceUUID = x.DeviceUUID,
            ExceptionMessages = x.ExceptionMessages,
            ExceptionNames = x.ExceptionNames,
            LogLevel = x.LogLevel,
            LogEntryUUID = x.LogUUID,
            LogMessage = x.LogMessage,
            Notes = x.LogNotes,
            StackTrace = x.StackTrace,
            WhenUTC = x.LogWhenUTC,
        }).ToArray();
    }

    /// <summary>
    /// Stores a batch of log entries, prunes the log table, and raises one Create event per entry.
    /// Several entries for one device give repeated events, which the throttle merges into one
    /// delivery.
    /// </summary>
    public async Task PushGetDeviceLogsAsync(DeviceLogEntryDTOV2[] deviceLogEntryDTOV2s, CancellationToken cancellationToken)
    {
        if (deviceLogEntryDTOV2s is null)
        {
            throw new ArgumentNullException(nameof(deviceLogEntryDTOV2s));
        }

        // The events are built before saving, so they mirror the input array entry for entry.
        var events = deviceLogEntryDTOV2s.Select(x => new DeviceChangedEventArgDTO(x.DeviceUUID, CrudOperations.Create)).ToArray();

        int savechangescount = 0;
        using (DeviceModelContext db = this.dbFactory.CreateDbContext())
        {
            var items = deviceLogEntryDTOV2s.Select(x => new DeviceLogDALV2
            {
                DeviceUUID = x.DeviceUUID,
                ExceptionMessages = x.ExceptionMessages,
                ExceptionNames = x.ExceptionNames,
                LogLevel = x.LogLevel,
                LogMessage = x.LogMessage,
                LogUUID = x.LogEntryUUID,
                LogNotes = x.Notes,
                StackTrace = x.StackTrace,
                LogWhenUTC = x.WhenUTC,
            }).ToArray();

            // An empty array adds nothing, so the save count is 0 and no event is raised.
            db.DeviceLogs.AddRange(items);
            savechangescount = await db.SaveChangesAsync(cancellationToken);

            // Pruning runs after the save, so the new entries are already subject to it.
            await this.pruneDeviceLogs.PruneAsync(db, cancellationToken);
        }


        if (savechangescount > 0)
        {
            this.OnDisplayDevicesChanged(events, true);
        }
    }

    /// <summary>
    /// Logs through the given logger, if any, using a DeviceLogException that wraps the device, the
    /// exception and the message. It then stores the same message as a single device log entry.
    /// </summary>
    public Task PushDeviceLogAsync(Exception? exception, string LogMessage, LogLevel logLevel, string DeviceUUID, string notes, ILogger? locallogger, CancellationToken cancellationToken)
    {
        var entries = DeviceLogEntryDTOV2.CreateFrom(exception, LogMessage, logLevel, DeviceUUID, notes);
        DeviceLogException dex = new(DeviceUUID, exception, LogMessage);
        locallogger?.Log(logLevel, dex, LogMessage);
        return this.PushGetDeviceLogsAsync([entries], cancellationToken);
    }

    /// <summary>
    /// Counts devices that are on unsupported versions and devices that have an update available.
    /// The version service is asked once per distinct version. For example, versions [1.0, 1.0,
    /// 2.0] with 1.0 unsupported give an unsupported count of 2.
    /// </summary>
    public async Task<DeviceVersionFeatureCountDTOV2> GetDeviceVersionFeatureCounts(CancellationToken cancellationToken)
    {
        using (DeviceModelContext db = this.dbFactory.CreateDbContext())
        {
            var items = await db.DisplayDevices.Select(x => x.ProgramVersion).ToArrayAsync(cancellationToken);
            // GroupBy accepts a null key, so all devices without a version form one group and are
            // evaluated once.
            var tally = items.GroupBy(ProgramVersion => ProgramVersion)
                .Select(ProgramVersiongroup => new { ProgramVersion = ProgramVersiongroup.Key, t = deviceVersionServiceV2.GetUpdateStatus(ProgramVersiongroup.Key), Count = ProgramVersiongroup.Count() })
                .ToArray();
            int unsupported = tally.Where(x => x.t.IsUnsupportedVersion).Sum(x => x.Count);
            // The two counts are summed separately, so a device whose version sets both flags
            // counts toward each.
            int updateavailable = tally.Where(x => x.t.IsUpdateAvailable).Sum(x => x.Count);

            return new DeviceVersionFeatureCountDTOV2(UnsupportedVersionCount: unsupported, UpdateAvailableCount: updateavailable);
        }
    }

    /// <summary>
    /// The device graph, resolved when asked for, as the graph service itself depends on this one.
    /// </summary>
    public Task<Graph> GetDefaultGraphAsync(Func<object, bool> value, GraphContainment graphContainment, CancellationToken cancellationToken = default) =>
        serviceProvider.GetRequiredService<IGraphService>().GetDeviceGraphAsync(x => value(x), graphContainment, cancellationToken);

    /// <summary>
    /// Returns the values of the shared map, in the dictionary's enumeration order.
    /// </summary>
    public async Task<TimeZoneDTO[]> GetEliteTimeZonesAsync(CancellationToken cancellationToken)
    {
        var temp = await this.TimeZoneMapLazyTask.Value;
        return temp.Values.ToArray();
    }

    /// <summary>
    /// Returns the shared dictionary instance itself, typed as read-only. Every caller sees the
    /// same object.
    /// </summary>
    public async Task<IReadOnlyDictionary<string, TimeZoneDTO>> GetEliteTimeZonesDictionaryAsync(CancellationToken cancellationToken)
    {
        Dictionary<string, TimeZoneDTO> temp = await this.TimeZoneMapLazyTask.Value;
        return temp;
    }

    /// <summary>
    /// Assigned in the constructor. Holds the one task that loads the time-zone map, keyed by Id.
    /// </summary>
    private readonly Lazy<Task<Dictionary<string, TimeZoneDTO>>> TimeZoneMapLazyTask;

    /// <summary>
    /// Reads the embedded time-zone JSON as an array. It requires exactly one manifest resource
    /// whose name ends with "TimeZones.json".
    /// </summary>
    private async Task<TimeZoneDTO[]> _Hidden_GetEliteTimeZonesAsync(CancellationToken cancellationToken)
    {
        string resourceNameSuffix = "TimeZones.json";        
        Assembly assembly = typeof(DeviceServiceV2).Assembly;
        string fullname;
        try
        {
            // Single throws InvalidOperationException for zero matches and also for several. Both
            // cases are rethrown below with the list of every resource name.
            fullname = assembly.GetManifestResourceNames().Where(x => x.EndsWith(resourceNameSuffix)).Single();
        }
        catch (InvalidOperationException ex)
        {
            throw new ApplicationException("resourceNameSuffix " + resourceNameSuffix + " not found in " + string.Join(", ", assembly.GetManifestResourceNames()), ex);
        }
                    
        using (var stream = assembly.GetManifestResourceStream(fullname))
        {
            // A null stream or a null deserialised array throws ArgumentNullException rather than
            // yielding an empty table.
            ArgumentNullException.ThrowIfNull(stream);
            var data = await System.Text.Json.JsonSerializer.DeserializeAsync<TimeZoneDTO[]>(stream, cancellationToken: cancellationToken);
            ArgumentNullException.ThrowIfNull(data);
            return data;
        }
    }
}
