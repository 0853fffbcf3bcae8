/*
 * Stores ENET records in the device database, each keyed by a GUID string and linked to display
 * devices only by matching IP address. The create, read, update and delete methods return DTOs
 * that gather the devices, groups, subscriptions, design collections, ports and MAC addresses
 * found at that IP. Every read first runs CreateRecordsAsync, so each device IP that has no ENET
 * row gets a placeholder row. Create, update and remove raise ENETChanged when they save changes;
 * a one-second throttled handler merges those batches, and each delivery also fires
 * SomethingChanged. Network discovery updates existing rows by MAC or IP, and the scan entry point
 * can also create rows and start a scan job.
 */
using ZenroRo.Core.Tools;
using ZenroRo.Core.Tools.AsyncEvent;
using ZenroRo.Core.Tools.AsyncEventWithThrottle;
using ZenroRo.Core.Tools.Collections;
using ZenroRo.Elite.TotalClient.Abstractions.CommonV2;
using ZenroRo.Elite.TotalClient.Abstractions.DeviceV2;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2;
using ZenroRo.Elite.TotalClient.Abstractions.ENETv2;
using ZenroRo.Elite.TotalClient.Abstractions.GroupsV2;
using ZenroRo.Elite.TotalClient.Abstractions.ScannerV2;
using ZenroRo.Elite.TotalClient.Abstractions.SubscriptionsV2;
using ZenroRo.Elite.TotalClient.DAL.DeviceModel;
using ZenroRo.NetworkDiscovery.Abstractions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;



namespace ZenroRo.Elite.TotalClient.ENETV2
{
    public class ENETServiceV2
        : IENETServiceV2, ISimpleRefreshEvent, IENETEventPublisherServiceV2, IDisposable
    {
        /// <summary>
        /// Guards Dispose(bool) so the throttled handler is disposed at most once.
        /// </summary>
        private bool disposedValue;

        IDesignCollectionServiceV2 designService;
        IScanningServiceV2 networkService;
        INetworkDiscoveryService networkDiscoveryService;
        /// <summary>
        /// Throttled publisher behind ENETChanged. Raised arrays are buffered, and the combiner
        /// given in the constructor flattens them into one array per delivery.
        /// </summary>
        private readonly AsyncEventHandlerWithThrottle<ENETChangedEventArgDTO[], ENETChangedEventArgDTO[]> asyncEventHandlerENETChanged;
        /// <summary>
        /// Subscriptions are forwarded to the throttled handler, so listeners receive merged
        /// batches rather than one call per Raise.
        /// </summary>
        public event AsyncEventHandler<ENETChangedEventArgDTO[]> ENETChanged
        {
            add
            {
                asyncEventHandlerENETChanged.Event += value;
            }

            remove
            {
                asyncEventHandlerENETChanged.Event -= value;
            }
        }
        /// <summary>
        /// Raised when somethine changed in the Database. Apply a listener filter if you are only interested in a limited number of entities.
        /// </summary>
        public event AsyncEventHandler? SomethingChanged = null;
        private readonly IServiceProvider serviceProvider;
        private readonly ILogger logger;
        private readonly IDbContextFactory<DeviceModelContext> dbFactory;
        private readonly ISubscriptionServiceV2 subscriptionServiceV2;
        private readonly IDeviceServiceV2 deviceService;

        /// <summary>
        /// Every collaborator except the logger is resolved with GetRequiredService, so
        /// construction throws if any of them is not registered.
        /// </summary>
        public ENETServiceV2(ILogger<ENETServiceV2> logger, IServiceProvider serviceProvider)
        {
            this.serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
            this.logger = logger;
            this.dbFactory = serviceProvider.GetRequiredService<IDbContextFactory<DeviceModelContext>>();
            this.subscriptionServiceV2 = serviceProvider.GetRequiredService<ISubscriptionServiceV2>();
            this.deviceService = serviceProvider.GetRequiredService<IDeviceServiceV2>();
            this.designService = serviceProvider.GetRequiredService<IDesignCollectionServiceV2>();
            this.networkService = serviceProvider.GetRequiredService<IScanningServiceV2>();
            this.networkDiscoveryService = serviceProvider.GetRequiredService<INetworkDiscoveryService>();


            // The combiner flattens the buffered arrays in order. For example, [A] and [B, C]
            // raised within the one-second window are delivered once as [A, B, C].
            this.asyncEventHandlerENETChanged = new(
                x => x
                            .SelectMany(y => y.Select(x => x))
                            .ToArray()
                , TimeSpan.FromSeconds(1)
            );


            // Chains the events: each throttled ENETChanged delivery triggers SomethingChanged
            // with empty event args, so listeners to SomethingChanged learn that something changed
            // but not what.
            this.ENETChanged += (a, b) => this.SomethingChanged.InvokeAsync(a, EventArgs.Empty);
            // Published discoveries flow into UpdateFromDiscoveryNoScanAsync. That path only
            // updates existing rows and never creates new ENET rows.
            networkDiscoveryService.DiscoveryPublished += NetworkDiscoveryService_DiscoveryPublished;

        }


        /// <summary>
        /// Turns a discovery publication into its MAC addresses and runs the no-create update over
        /// them. An empty publication does nothing, and the update cannot be cancelled from here
        /// because it is given CancellationToken.None.
        /// </summary>
        private async Task NetworkDiscoveryService_DiscoveryPublished(object sender, DiscoveryPublishedEventArgDTO[] eventArgs)
        {
            if (eventArgs.Any())
            {
                await UpdateFromDiscoveryNoScanAsync(eventArgs.Select(e => e.tlvWrapper.MACAddress).ToArray(), CancellationToken.None);
            }
        }

        /// <summary>
        /// Standard dispose pattern. Only the throttled handler is released, and only when called
        /// from Dispose rather than a finalizer.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    asyncEventHandlerENETChanged?.Dispose();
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
        /// Waits for the throttled handler to deliver any buffered change batches. Useful before
        /// shutdown or in tests that assert on events.
        /// </summary>
        public async Task FlushAsync(CancellationToken none)
        {
            await Task.WhenAll(
                    asyncEventHandlerENETChanged.FlushAsync()
                );
        }

        /// <summary>
        /// Wraps one UUID and operation in a single-element array, so the throttle can merge it
        /// with other pending changes.
        /// </summary>
        public void OnENETChanged(string ENETUUID, CrudOperations crud)
        {
            asyncEventHandlerENETChanged.Raise([new(ENETUUID,crud)]);
        }

        /// <summary>
        /// Raises the given array as one batch. The WithParentUpdate flag does not alter what is
        /// raised.
        /// </summary>
        public void OnENETChanged(ENETChangedEventArgDTO[] items, bool WithParentUpdate)
        {
            this.asyncEventHandlerENETChanged.Raise(items);
        }

        /// <summary>
        /// Inserts a new ENET row, lets the caller fill it through IENETUpdateV2, saves it, and
        /// returns the enriched DTO read back from the same context.
        /// </summary>
        public async Task<ENETDTOV2> CreateENETAsync(Action<IENETUpdateV2> updateaction
              , CancellationToken cancellationToken)
        {
            int savechangescount = 0;
            ENETDTOV2? result = null;
            {
                // The inner block scopes the context, so it is disposed before the change event is
                // raised below.
                await using var db = dbFactory.CreateDbContext();
                // The primary key is generated here as a new GUID string, so callers cannot choose
                // the UUID.
                var dbentity = db.ENETDevices.Add(new ENETDALV2() { ENETUUID = Guid.NewGuid().ToString() });

                // Code and notes default to empty strings before the caller's action runs, so they
                // are never null unless the action sets them to null.
                dbentity.Entity.ENETCode = dbentity.Entity.ENETCode ?? String.Empty;
                dbentity.Entity.ENETNotes = dbentity.Entity.ENETNotes ?? String.Empty;

                ApplyUpdateFunction.UpdateWith(dbentity.Entity, updateaction);

                savechangescount = await db.SaveChangesAsync(cancellationToken);
                // Reads the saved row back through GetOneOrDefault so the returned DTO carries the
                // related device data. A missing row surfaces as an ArgumentNullException.
                result = await GetOneOrDefault(db, dbentity.Entity.ENETUUID, cancellationToken);
                ArgumentNullException.ThrowIfNull(result);
            }
            // The Create event is raised only when SaveChanges reported affected rows.
            if (savechangescount > 0)
            {
                this.OnENETChanged(result.ENETUUID, CrudOperations.Create);

            }
            return result;
        }

        /// <summary>
        /// Builds the full DTO for one ENET, or returns null when the key is not found. Related
        /// data is not a database join: it filters every device from deviceService whose ENet IP
        /// equals this ENET's IP. An ENET with no IP, or no matching devices, gets empty related
        /// arrays.
        /// </summary>
        private async Task<ENETDTOV2?> GetOneOrDefault(DeviceModelContext db, string ENETUUID, CancellationToken cancellationToken)
        {
            // FindAsync can return an entity already tracked by this context, which is how Create
            // and Update see their just-saved entity.
            var data = await db.ENETDevices.FindAsync([ENETUUID], cancellationToken: cancellationToken);
            var item = data;
            if (item == null)
            {
                return null;
            }

            // Loads all devices and filters them in memory, so cost grows with the total device
            // count, not with the devices on this ENET.
            var AllDevices = await deviceService.GetDevicesAsync(cancellationToken);

            var devices = AllDevices.Where(x => x.ENet.IPAddress == item.ENETIPAddress).ToArray();

            var deviceArray = devices.Select(x => new DisplayDeviceMiniDTOV2()
            {
                DeviceCode = x.DeviceCode,
                DeviceName = x.DeviceName,
                DeviceUUID = x.DeviceUUID,
                DeviceStatus = x.DeviceStatus
            }).ToArray();
            // Only devices with a subscription source contribute. Distinct removes duplicates by
            // the DTO type's equality.
            var subArray = devices.Where(x => x.SubscriptionSource != null).Select(x => new SubscriptionMiniDTOV2()
            {
                SubscriptionCode = x.SubscriptionSource!.SubscriptionCode,
                SubscriptionName = x.SubscriptionSource!.SubscriptionName,
                SubscriptionUUID = x.SubscriptionSource!.SubscriptionUUID
            }).Distinct().ToArray();
            var groupArray = devices.Select(x => new DeviceGroupMiniDTOV2()
            {
                DeviceGroupName = x.DeviceGroupName,
                DeviceGroupCode = x.DeviceGroupCode,
                DeviceGroupColor = x.DeviceGroupColor,
                DeviceGroupUUID = x.DeviceGroupUUID
            }).Distinct().ToArray();

            // Design IDs are not de-duplicated here, so repeated IDs go to the design service as
            // they are.
            string[] designIDs = devices.Select(x => x.DesignCollectionUUID).ToArray();

            var c = await designService.GetDesignCollectionMiniDTOs(designIDs, cancellationToken);

            // Cast to ValueList because the DTO property expects that type, which the design
            // service result must be.
            var designArray = (ValueList<DesignCollectionMiniDTOV2>)c;

            // Merges the MACs reported by devices with the row's own auto-discovered MAC, drops
            // blank values, then sorts and de-duplicates. For example, devices reporting BB and AA
            // with auto MAC BB give [AA, BB].
            var physicalAddresses = devices.Select(x => x.ENet.PhysicalAddress).Concat(new[] { item.ENETAutoPhysicalAddress }).Where(a => !string.IsNullOrWhiteSpace(a)).Select(x => x).OrderBy(x => x).Distinct().ToArray();

            return new ENETDTOV2()
            {
                SubscriptionMiniDTOs = subArray,
                DeviceGroupMiniDTOs = groupArray,
                DesignCollectionMiniDTOs = designArray,
                DeviceMiniDTOs = deviceArray,
                ENETUUID = item.ENETUUID,
                ENETIPAddress = item.ENETIPAddress,
                ENETPhysicalAddresses = physicalAddresses,
                ENETName = item.ENETName,
                ENETCode = item.ENETCode,
                ENETNotes = item.ENETNotes,
                ENETColor = item.ENETColor,
                ENETOwner = item.ENETOwner,
                AddedUTC = item.AddedUTC,
                UpdatedUTC = item.UpdatedUTC,
                PortsInUse = devices.Select(e => e.ENet.Port).Distinct().ToArray()
            };
        }

        /// <summary>
        /// Write-only adapter that lets callers set chosen ENET fields through IENETUpdateV2
        /// without touching the entity directly. Properties the action does not set keep their
        /// current values.
        /// </summary>
        public class ApplyUpdateFunction : IENETUpdateV2
        {
            private readonly ENETDALV2 targetitem;


            private ApplyUpdateFunction(ENETDALV2 item)
            {
                this.targetitem = item;
            }

            /// <summary>
            /// Runs the caller's action against the given entity in place and returns that same
            /// instance. The private constructor makes this the only way to obtain an adapter.
            /// </summary>
            public static ENETDALV2 UpdateWith(ENETDALV2 item, Action<IENETUpdateV2> action)
            {
                ApplyUpdateFunction fn = new ApplyUpdateFunction(item);
                action(fn);
                return fn.targetitem;
            }

            public string? ENETName { set => targetitem.ENETName = value; }
            public string? ENETCode { set => targetitem.ENETCode = value; }
            public string? ENETNotes { set => targetitem.ENETNotes = value; }
            public string? ENETColor { set => targetitem.ENETColor = value; }
            public string? ENETIPAddress { set => targetitem.ENETIPAddress = value; }
            /// <summary>
            /// The interface's ENETPhysicalAddress is stored in ENETAutoPhysicalAddress, the value
            /// GetOneOrDefault and GetENETsAsync add to the physical address list.
            /// </summary>
            public string? ENETPhysicalAddress { set => targetitem.ENETAutoPhysicalAddress = value; }
            public string? ENETOwner { set => targetitem.ENETOwner = value; }
        }


        /// <summary>
        /// Deletes the rows whose UUIDs are given. Duplicate UUIDs are collapsed and unknown UUIDs
        /// are ignored.
        /// </summary>
        public async Task RemoveENETsAsync(string[] ENETUUID, CancellationToken cancellationToken)
        {
            string[] removedUUIDs = Array.Empty<string>();

            int savechangescount = 0;
            {
                await using var db = dbFactory.CreateDbContext();
                var temp = ENETUUID.Distinct().ToArray();
                var items = await db.ENETDevices.Where(x => temp.Any(y => y == x.ENETUUID)).ToArrayAsync(cancellationToken);
                // Captures the UUIDs that actually exist before removal, so Delete events name
                // only rows that were removed.
                removedUUIDs = items.Select(x => x.ENETUUID).ToArray();
                db.ENETDevices.RemoveRange(items);
                savechangescount = await db.SaveChangesAsync(cancellationToken);
            }
            // With no matching rows, SaveChanges returns 0 and no event is raised.
            if (savechangescount > 0)
            {
                OnENETChanged(removedUUIDs.Select(x => new ENETChangedEventArgDTO(x, CrudOperations.Delete)).ToArray(), false);
            }
        }


        /// <summary>
        /// Looks up one ENET by UUID and throws EntityNotFoundException when it is absent.
        /// </summary>
        public async Task<ENETDTOV2> GetENETAsync(string ENETUUID
                , CancellationToken cancellationToken)
        {
            await using var db = dbFactory.CreateDbContext();

            // Runs first so an ENET implied by a device IP exists before the lookup.
            await CreateRecordsAsync(db, cancellationToken);

            var temp = await GetOneOrDefault(db, ENETUUID, cancellationToken);
            ENETDTOV2 e = temp ?? throw new EntityNotFoundException<ENETDALV2>(ENETUUID);

            return e;
        }
        /// <summary>
        /// Looks up an ENET by IP. The exception key is prefixed with "IP:" so it is not read as a
        /// UUID. If several rows share the IP, the first one the query returns is used.
        /// </summary>
        public async Task<ENETDTOV2> GetENETByIPAsync(string ENETIP
                , CancellationToken cancellationToken)
        {
            await using var db = dbFactory.CreateDbContext();

            await CreateRecordsAsync(db, cancellationToken);

            var item = await db.ENETDevices.FirstOrDefaultAsync(e => e.ENETIPAddress == ENETIP, cancellationToken);
            if (item == null)
            {
                throw new EntityNotFoundException<ENETDALV2>("IP:" + ENETIP);
            }

            var temp = await GetOneOrDefault(db, item.ENETUUID, cancellationToken);

            ENETDTOV2 m = temp ?? throw new EntityNotFoundException<ENETDALV2>(item.ENETUUID);

            return m;
        }
        /// <summary>
        /// Like the IP lookup but matches ENETAutoPhysicalAddress. A missing MAC throws
        /// ArgumentNullException rather than EntityNotFoundException.
        /// </summary>
        private async Task<ENETDTOV2> GetENETByAutoMACAsync(string ENETMAC, CancellationToken cancellationToken)
        {
            await using var db = dbFactory.CreateDbContext();

            await CreateRecordsAsync(db, cancellationToken);

            var item = await db.ENETDevices.FirstOrDefaultAsync(e => e.ENETAutoPhysicalAddress == ENETMAC, cancellationToken);
            ArgumentNullException.ThrowIfNull(item);

            var temp = await GetOneOrDefault(db, item.ENETUUID, cancellationToken);

            ENETDTOV2 k = temp ?? throw new EntityNotFoundException<ENETDALV2>(ENETMAC);

            return k;
        }

        /// <summary>
        /// Applies the caller's action to an existing row, saves it, and returns the refreshed DTO.
        /// An unknown UUID throws before anything is saved.
        /// </summary>
        public async Task<ENETDTOV2> UpdateENETAsync(string ENETUUID
                , Action<IENETUpdateV2> updateaction
                , CancellationToken cancellationToken)
        {
            int savechangescount = 0;
            ENETDTOV2? result = null;
            {
                await using var db = dbFactory.CreateDbContext();
                var dbentity = await db.ENETDevices.FindAsync([ENETUUID], cancellationToken: cancellationToken);
                if (dbentity == null)
                {
                    throw new EntityNotFoundException<ENETDALV2>(ENETUUID);
                }
                ApplyUpdateFunction.UpdateWith(dbentity, updateaction);

                // When the action sets the same values the row already holds, the count is
                // typically 0 and no Update event follows.
                savechangescount = await db.SaveChangesAsync(cancellationToken);
                result = await GetOneOrDefault(db, dbentity.ENETUUID, cancellationToken);
                ArgumentNullException.ThrowIfNull(result);
            }
            if (savechangescount > 0)
            {
                // Announced with CrudOperations.Update, so listeners can tell an update from a
                // creation by the operation value.
                OnENETChanged(result.ENETUUID, CrudOperations.Update);

            }
            return result;
        }

        /// <summary>
        /// Returns every ENET with its related data. Each device field is grouped once into a
        /// lookup keyed by device IP, so related data is not rebuilt per row.
        /// </summary>
        public async Task<ENETDTOV2[]> GetENETsAsync(CancellationToken cancellationToken)
        {
            await using var db = dbFactory.CreateDbContext();

            // Inserts any missing rows first, then loads all rows, so the placeholder rows are
            // included in the result.
            await CreateRecordsAsync(db, cancellationToken);

            var item = await db.ENETDevices.ToArrayAsync(cancellationToken);

            var AllDevices = await deviceService.GetDevicesAsync(cancellationToken);

            // Devices without an IP are left out of every lookup. An ENET's related arrays come
            // only from devices that share its IP.
            var mapDevice = AllDevices.Where(x => x.ENet.IPAddress != null)
                .ToLookup(x => x.ENet.IPAddress, x => new DisplayDeviceMiniDTOV2()
                {
                    DeviceCode = x.DeviceCode,
                    DeviceName = x.DeviceName,
                    DeviceUUID = x.DeviceUUID,
                    DeviceStatus = x.DeviceStatus
                });
            var mapPorts = AllDevices.Where(x => x.ENet.IPAddress != null)
                .ToLookup(x => x.ENet.IPAddress, x => x.ENet.Port);
            var mapGroup = AllDevices.Where(x => x.ENet.IPAddress != null)
                .ToLookup(x => x.ENet.IPAddress, x => new DeviceGroupMiniDTOV2()
                {
                    DeviceGroupName = x.DeviceGroupName,
                    DeviceGroupCode = x.DeviceGroupCode,
                    DeviceGroupColor = x.DeviceGroupColor,
                    DeviceGroupUUID = x.DeviceGroupUUID,
                });
            var mapSub = AllDevices.Where(x => x.ENet.IPAddress != null && x.SubscriptionSource != null)
                .ToLookup(x => x.ENet.IPAddress, x => new SubscriptionMiniDTOV2()
                {
                    SubscriptionCode = x.SubscriptionSource!.SubscriptionCode,
                    SubscriptionName = x.SubscriptionSource!.SubscriptionName,
                    SubscriptionUUID = x.SubscriptionSource!.SubscriptionUUID
                });
            var mapMAC = AllDevices.Where(x => x.ENet.IPAddress != null && !string.IsNullOrWhiteSpace(x.ENet.PhysicalAddress))
                .ToLookup(x => x.ENet.IPAddress, x => x.ENet.PhysicalAddress);


            // Starts one design-service request per distinct device IP, each with that IP's
            // distinct design IDs, and then waits for all of them together.
            var temp_design_arrayofTasks = AllDevices.Where(x => x.ENet.IPAddress != null).GroupBy(x => x.ENet.IPAddress, x => x.DesignCollectionUUID).Select(async x =>
            {
                return new { ENetIPAddress = x.Key, MiniDtos = await designService.GetDesignCollectionMiniDTOs(x.ToArray().Distinct().ToArray(), cancellationToken) };
            }).ToArray();
            await Task.WhenAll(temp_design_arrayofTasks);
            // Flattens the per-IP results into a lookup from IP to design DTOs. Result is safe
            // here because every task has already completed.
            var map_designCollectionMiniDTOs = temp_design_arrayofTasks.Select(x => x.Result)
                .SelectMany(x => x.MiniDtos.Select(y => new { x.ENetIPAddress, MiniDto = y }))
                .ToLookup(x => x.ENetIPAddress, x => x.MiniDto);


            // Indexing a lookup with an IP that has no devices yields an empty sequence, so such
            // an ENET gets empty related arrays instead of an error. Physical addresses are merged
            // as in GetOneOrDefault.
            return item
                .Select(b =>
            new ENETDTOV2()
            {
                ENETUUID = b.ENETUUID,
                ENETIPAddress = b.ENETIPAddress,
                ENETName = b.ENETName,
                ENETCode = b.ENETCode,
                ENETNotes = b.ENETNotes,
                ENETColor = b.ENETColor,
                AddedUTC = b.AddedUTC,
                UpdatedUTC = b.UpdatedUTC,
                ENETOwner = b.ENETOwner,
                DeviceMiniDTOs = mapDevice[b.ENETIPAddress].ToArray().Distinct().ToArray(),
                DeviceGroupMiniDTOs = mapGroup[b.ENETIPAddress].ToArray().Distinct().ToArray(),
                DesignCollectionMiniDTOs = map_designCollectionMiniDTOs[b.ENETIPAddress].ToArray().Distinct().ToArray(),
                SubscriptionMiniDTOs = mapSub[b.ENETIPAddress].ToArray().Distinct().ToArray(),
                PortsInUse = mapPorts[b.ENETIPAddress].ToArray().Distinct().ToArray(),
                ENETPhysicalAddresses = mapMAC[b.ENETIPAddress].Append(b.ENETAutoPhysicalAddress).Where(a => !string.IsNullOrWhiteSpace(a)).OrderBy(x => x).Select(x => x).OrderBy(x => x).Distinct().ToArray()
            })
                .ToArray();

        }
        /// <summary>
        /// Adds an ENET row for each distinct display-device IP that has none, and returns the
        /// number of rows saved, or 0 when nothing was missing. These inserts bypass
        /// CreateENETAsync, so no change event is raised for them.
        /// </summary>
        private async Task<int> CreateRecordsAsync(DeviceModelContext db, CancellationToken cancellationToken)
        {
            // Device IPs are gathered from the display devices' ENET data, excluding devices whose
            // IP is null.
            var enetIPAddresses = db.DisplayDevices.Where(x => x.EnetDevice!.IPAddress != null).Select(x => x.EnetDevice!.IPAddress!).Distinct().ToArray();
            var existingEnetIPAddresses = db.ENETDevices.Where(x => enetIPAddresses.Contains(x.ENETIPAddress)).Select(x => x.ENETIPAddress).ToArray();

            // The set difference leaves the device IPs that have no ENET row yet.
            var needToMake = enetIPAddresses.Except(existingEnetIPAddresses);
            if (needToMake.Any())
            {
                foreach (var enetIP in needToMake)
                {
                    // Placeholder rows are owned by MANUAL, and their code uses the last
                    // dot-separated part of the IP, so an IP ending in .42 becomes EN-42.
                    db.ENETDevices.Add(new ENETDALV2()
                    {
                        ENETIPAddress = enetIP,
                        ENETName = "Unnamed ENET",
                        ENETCode = $"EN-{enetIP.Split('.').TakeLast(1).FirstOrDefault() ?? "000"}",
                        ENETOwner = "MANUAL"
                    });
                }
                // Saves with no cancellation token, so the caller's token does not stop this
                // write.
                return await db.SaveChangesAsync(); ;
            }
            return 0;
        }


        /// <summary>
        /// Creates or updates ENET rows for the given MAC addresses from discovery data, then
        /// creates and starts one scan job over the addresses that were processed. The response
        /// from job creation is returned.
        /// </summary>
        public async Task<CreateScanJobResponseDTO> CreateOrUpdateFromDiscoveryAndScanAsync(ValueList<string> physicalAddresses, CancellationToken cancellationToken)
        {
            ValueList<DiscoveryDTO> temp = await networkDiscoveryService.GetDiscoveredAsync(CancellationToken.None);

            var tempDict = physicalAddresses.Where(i => i is not null).ToHashSet();

            var existingEnets = await GetENETsAsync(cancellationToken);


            CreateScanJobRequestItemDTO[] scanRequests = Array.Empty<CreateScanJobRequestItemDTO>();
            var existingAddresses = existingEnets.Select(e => e.ENETIPAddress).ToArray();
            var existingMACs = existingEnets.Where(e => e.ENETOwner.Contains("DISCOVERY")).SelectMany(e => e.ENETPhysicalAddresses).ToArray();

            // The creation and update work happens here, and the returned addresses become the
            // scan targets.
            var scanAddresses = await CreateOrUpdateFromDiscoveryNoScanAsync(physicalAddresses, cancellationToken);                

            var ports = networkService.GetDefaultPorts();
            // All addresses go into a single request item scanned on the scanner's default ports.
            scanRequests = scanRequests.Append(new CreateScanJobRequestItemDTO(scanAddresses, ports)).ToArray();
            // The job is named with the current UTC time. Creation and start use
            // CancellationToken.None, so once this point is reached the caller's token no longer
            // stops them.
            var scanID = await networkService.CreateScanJobAsync(DateTime.UtcNow.ToString(), "Scan For auto discovery", scanRequests, CancellationToken.None);
            await networkService.StartScanJobAsync(scanID.ScanJobUUID, CancellationToken.None);
             
            return scanID;
        }
        /// <summary>
        /// For each discovered entry whose MAC is in the requested set, creates an ENET row when
        /// both its MAC and its address are new. It then reconciles the rows through
        /// UpdateFromDiscoveryNoScanAsync and returns the addresses handled, one per matching
        /// entry.
        /// </summary>
        private async Task<List<string>> CreateOrUpdateFromDiscoveryNoScanAsync(ValueList<string> physicalAddresses, CancellationToken cancellationToken)
        {
            ValueList<DiscoveryDTO> temp = await networkDiscoveryService.GetDiscoveredAsync(CancellationToken.None);

            // Null MACs are dropped from the requested set, so they never match.
            var tempDict = physicalAddresses.Where(i => i is not null).ToHashSet();

            var existingEnets = await GetENETsAsync(cancellationToken);


            CreateScanJobRequestItemDTO[] scanRequests = Array.Empty<CreateScanJobRequestItemDTO>();
            var existingAddresses = existingEnets.Select(e => e.ENETIPAddress).ToArray();
            // MACs counted as known come only from rows whose owner contains DISCOVERY, including
            // device-reported MACs on those rows.
            var existingMACs = existingEnets.Where(e => e.ENETOwner.Contains("DISCOVERY")).SelectMany(e => e.ENETPhysicalAddresses).ToArray();

            List<string> scanAddresses = new();


            // Both known lists are snapshots taken before the loop, so a row created in one pass
            // is not seen by later passes.
            foreach (var i in temp.Where(d => tempDict.Contains(d.MACAddress)))
            {
                // An entry is used only when it has a MAC and an address. IPv4Address is
                // preferred, and IPAddresEndPoint is the fallback.
                if ((i.IPv4Address ?? i.IPAddresEndPoint) != null && i.MACAddress != null)
                {
                    if (!existingMACs.Contains(i.MACAddress))
                    {
                        // An address already held by a row, such as a manual placeholder, is not
                        // duplicated here. The update step below claims that row instead.
                        if (!existingAddresses.Contains(i.IPv4Address ?? i.IPAddresEndPoint))
                        {
                            var res = await CreateENETAsync(x =>
                            {

                                x.ENETIPAddress = (i.IPv4Address ?? i.IPAddresEndPoint)!;
                                x.ENETName = "Auto Detect " + i.Identity;
                                // The code uses the MAC's last two characters, so a MAC ending in
                                // 55 gives Auto 55.
                                x.ENETCode = "Auto " + i.MACAddress?[^2..];
                                x.ENETNotes = "Registered with Identity " + i.Identity;
                                x.ENETOwner = "DISCOVERY|" + i.MACAddress;
                                // Stored in ENETAutoPhysicalAddress, which puts the MAC into the
                                // row's physical address list.
                                x.ENETPhysicalAddress = i.MACAddress;
                            }, cancellationToken);
                        }
                    }
                    //update with discovery data
                    await UpdateFromDiscoveryNoScanAsync(physicalAddresses, cancellationToken);
                    //Add to scanned addresses to scan 
                    scanAddresses.Add((i.IPv4Address ?? i.IPAddresEndPoint)!);
                }
            }
            // Entries that were filtered out contribute no address.
            return scanAddresses;
        }
        /// <summary>
        /// Reconciles existing rows with discovery data for the requested MACs and never creates a
        /// row. It returns the addresses of entries that matched an existing row.
        /// </summary>
        private async Task<List<string>> UpdateFromDiscoveryNoScanAsync(ValueList<string> physicalAddresses, CancellationToken cancellationToken)
        {
            ValueList<DiscoveryDTO> temp = await networkDiscoveryService.GetDiscoveredAsync(CancellationToken.None);

            var tempDict = physicalAddresses.Where(i => i is not null).ToHashSet();

            var existingEnets = await GetENETsAsync(cancellationToken);


            CreateScanJobRequestItemDTO[] scanRequests = Array.Empty<CreateScanJobRequestItemDTO>();
            var existingAddresses = existingEnets.Select(e => e.ENETIPAddress).ToArray();
            var existingMACs = existingEnets.Where(e => e.ENETOwner.Contains("DISCOVERY")).SelectMany(e => e.ENETPhysicalAddresses).ToArray();

            List<string> scanAddresses = new();


            foreach (var i in temp.Where(d => tempDict.Contains(d.MACAddress)))
            {
                if ((i.IPv4Address ?? i.IPAddresEndPoint) != null && i.MACAddress != null)
                {
                    // The MAC is not yet on any discovery-owned row, so a match is attempted by
                    // address.
                    if (!existingMACs.Contains(i.MACAddress))
                    {
                        if (!existingAddresses.Contains(i.IPv4Address ?? i.IPAddresEndPoint))
                        {
                            // No row has this MAC or this address. The entry is skipped, and its
                            // address is not returned.
                            continue;
                        }
                        else
                        {
                            // Claims the row already at this address for discovery by writing the
                            // DISCOVERY owner and the MAC onto it.
                            var exist = await GetENETByIPAsync(i.IPv4Address ?? i.IPAddresEndPoint, cancellationToken);
                            var res = await UpdateENETAsync(exist.ENETUUID, x =>
                            {
                                x.ENETOwner = "DISCOVERY|" + i.MACAddress;
                                x.ENETPhysicalAddress = i.MACAddress;
                            }, cancellationToken);
                        }
                    }
                    else
                    {
                        // Found among the discovery entries listing this MAC, whether stored on the
                        // entry or device-reported.
                        var exist = existingEnets.First(e => e.ENETOwner.Contains("DISCOVERY") && e.ENETPhysicalAddresses.Contains(i.MACAddress));
                        // The MAC is already known, so the row takes the current discovered
                        // address. This follows a device whose IP has changed.
                        var res = await UpdateENETAsync(exist.ENETUUID, x =>
                        {
                            x.ENETOwner = "DISCOVERY|" + i.MACAddress;
                            x.ENETIPAddress = i.IPv4Address ?? i.IPAddresEndPoint;
                        }, cancellationToken);
                    }

                    //Add to scanned addresses to scan 
                    scanAddresses.Add((i.IPv4Address ?? i.IPAddresEndPoint)!);
                }
            }


            // The list holds one address per entry that passed the checks and was not skipped.
            return scanAddresses;
        }
    }
}
