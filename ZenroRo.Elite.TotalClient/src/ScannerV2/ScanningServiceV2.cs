using System.Collections.Concurrent;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using ZenroRo.Core.Tools;
using ZenroRo.Core.Tools.AsyncEvent;
using ZenroRo.Core.Tools.AsyncEventWithThrottle;
using ZenroRo.Core.Tools.Collections;
using ZenroRo.Elite.TotalClient.Abstractions.CommonV2;
using ZenroRo.Elite.TotalClient.Abstractions.DeviceV2;
using ZenroRo.Elite.TotalClient.Abstractions.RemoteServicesV2;
using ZenroRo.Elite.TotalClient.Abstractions.ScannerV2;
using ZenroRo.Elite.TotalClient.DAL.DeviceModel;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace ZenroRo.Elite.TotalClient.ScannerV2
{
    /// <summary>
    /// Finds displays on the network: scans hosts for open ports that answer as SSH servers,
    /// registers a display for each such port, and keeps scan jobs and their items in the device
    /// model so their history can be shown.
    /// </summary>
    internal class ScanningServiceV2 : IScanningServiceV2, IScanningServiceEventPublisherServiceV2, IDisposable
    {
        private static readonly TimeSpan ConnectTimeout = TimeSpan.FromSeconds(2);
        private const int MAX_PARALLEL_PORTS = 16;

        private readonly ILogger logger;
        private readonly IServiceProvider serviceProvider;
        private readonly IDbContextFactory<DeviceModelContext> dbFactory;
        private readonly AsyncEventHandlerWithThrottle<ScanJobContentChangedEventArgDTO[], ScanJobContentChangedEventArgDTO[]> asyncEventHandlerScanJobChanged;
        private readonly AsyncEventHandlerWithThrottle<ScanJobItemContentChangedEventArgDTO[], ScanJobItemContentChangedEventArgDTO[]> asyncEventHandlerScanJobItemChanged;
        private readonly ConcurrentDictionary<string, CancellationTokenSource> runningJobs = new();

        public ScanningServiceV2(ILogger<ScanningServiceV2> logger, IServiceProvider serviceProvider)
        {
            this.logger = logger;
            this.serviceProvider = serviceProvider;
            dbFactory = serviceProvider.GetRequiredService<IDbContextFactory<DeviceModelContext>>();
            asyncEventHandlerScanJobChanged = new(orig => orig.SelectMany(x => x).ToArray(), TimeSpan.FromSeconds(1));
            asyncEventHandlerScanJobItemChanged = new(orig => orig.SelectMany(x => x).ToArray(), TimeSpan.FromSeconds(1));
            ScanJobContentChanged += (_, _) => SomethingChanged.InvokeAsync(this, EventArgs.Empty);
            ScanJobItemContentChanged += (_, _) => SomethingChanged.InvokeAsync(this, EventArgs.Empty);
        }

        public event AsyncEventHandler? SomethingChanged;

        public event AsyncEventHandler<ScanJobContentChangedEventArgDTO[]> ScanJobContentChanged
        {
            add => asyncEventHandlerScanJobChanged.Event += value;
            remove => asyncEventHandlerScanJobChanged.Event -= value;
        }

        public event AsyncEventHandler<ScanJobItemContentChangedEventArgDTO[]> ScanJobItemContentChanged
        {
            add => asyncEventHandlerScanJobItemChanged.Event += value;
            remove => asyncEventHandlerScanJobItemChanged.Event -= value;
        }

        /// <summary>
        /// SSH, and the ports an ENET forwards to the displays behind it: 5120 + 2*(subnet - 1) and the next,
        /// as the replace dialog works them out, for the first eight subnets.
        /// </summary>
        public ushort[] GetDefaultPorts() => [22, .. Enumerable.Range(5120, 16).Select(x => (ushort)x)];

        public async Task<ScanResultItemDTOV2> ScanAsync(string hostNameOrIPAddress, ushort[] ports, int MaxDegreeOfParallelism, CancellationToken cancellationToken = default)
        {
            IPAddress? address;
            try
            {
                address = IPAddress.TryParse(hostNameOrIPAddress, out var parsed)
                    ? parsed
                    : (await Dns.GetHostAddressesAsync(hostNameOrIPAddress, cancellationToken)).FirstOrDefault(x => x.AddressFamily == AddressFamily.InterNetwork);
            }
            catch (SocketException)
            {
                address = null;
            }
            if (address is null)
            {
                return new ScanResultItemDTOV2 { HostNameOrIPAddress = hostNameOrIPAddress, TargetPorts = ports, ScanStatus = ScanStatusesV2.InvalidHostNameOrIPAddress };
            }

            try
            {
                var pingable = await IsPingableAsync(address);
                var opened = new ConcurrentBag<ushort>();
                var sshOpened = new ConcurrentBag<ushort>();
                await Parallel.ForEachAsync(ports, new ParallelOptions { MaxDegreeOfParallelism = Math.Max(1, MaxDegreeOfParallelism), CancellationToken = cancellationToken }, async (port, ct) =>
                {
                    var (open, ssh) = await ProbePortAsync(address, port, ct);
                    if (open) opened.Add(port);
                    if (ssh) sshOpened.Add(port);
                });

                return new ScanResultItemDTOV2
                {
                    HostNameOrIPAddress = hostNameOrIPAddress,
                    IPAddress = address.ToString(),
                    TargetPorts = ports,
                    IsIPAddressLocal = IsLocalAddress(address),
                    IsPingable = pingable,
                    PortsOpened = [.. opened.Order()],
                    PortsSSHOpened = [.. sshOpened.Order()],
                    ScanStatus = ScanStatusesV2.Success,
                };
            }
            catch (OperationCanceledException)
            {
                return new ScanResultItemDTOV2 { HostNameOrIPAddress = hostNameOrIPAddress, IPAddress = address.ToString(), TargetPorts = ports, ScanStatus = ScanStatusesV2.Canceled };
            }
            catch (Exception ex)
            {
                logger.LogWarning(ex, "Scan of {Host} failed", hostNameOrIPAddress);
                return new ScanResultItemDTOV2 { HostNameOrIPAddress = hostNameOrIPAddress, IPAddress = address.ToString(), TargetPorts = ports, ScanStatus = ScanStatusesV2.Exception, Exception = ex };
            }
        }

        private static async Task<bool> IsPingableAsync(IPAddress address)
        {
            try
            {
                using var ping = new Ping();
                return (await ping.SendPingAsync(address, TimeSpan.FromSeconds(1))).Status == IPStatus.Success;
            }
            catch (PingException)
            {
                return false;
            }
        }

        private static bool IsLocalAddress(IPAddress address) =>
            IPAddress.IsLoopback(address) ||
            NetworkInterface.GetAllNetworkInterfaces().SelectMany(x => x.GetIPProperties().UnicastAddresses).Any(x => x.Address.Equals(address));

        /// <summary>
        /// Whether the port takes a connection, and whether what answers is an SSH server (its first
        /// line starts with "SSH-").
        /// </summary>
        private static async Task<(bool open, bool ssh)> ProbePortAsync(IPAddress address, ushort port, CancellationToken cancellationToken)
        {
            using var client = new TcpClient();
            using var timeout = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            timeout.CancelAfter(ConnectTimeout);
            try
            {
                await client.ConnectAsync(address, port, timeout.Token);
            }
            catch (Exception) when (!cancellationToken.IsCancellationRequested)
            {
                return (false, false);
            }

            try
            {
                timeout.CancelAfter(ConnectTimeout);
                var buffer = new byte[4];
                var read = 0;
                var stream = client.GetStream();
                while (read < buffer.Length)
                {
                    var count = await stream.ReadAsync(buffer.AsMemory(read), timeout.Token);
                    if (count == 0) break;
                    read += count;
                }
                return (true, read == 4 && Encoding.ASCII.GetString(buffer) == "SSH-");
            }
            catch (Exception) when (!cancellationToken.IsCancellationRequested)
            {
                return (true, false);
            }
        }

        /// <summary>
        /// A display behind an address is one SSH port on it. Ports seen before keep their display;
        /// new ones get a new display; displays on the address whose port no longer answers are
        /// reported missing.
        /// </summary>
        public async Task<ScanRegisterDeviceResponseDTOV2[]> RegisterDevicesAsync(ScanRegisterDeviceRequestDTOV2[] requests, CancellationToken cancellationToken = default)
        {
            var deviceService = serviceProvider.GetRequiredService<IDeviceServiceV2>();
            var results = new List<ScanRegisterDeviceResponseDTOV2>();
            foreach (var request in requests.Where(x => !string.IsNullOrWhiteSpace(x.IPAddress)))
            {
                List<(string uuid, ushort port)> known;
                using (var db = dbFactory.CreateDbContext())
                {
                    known = (await db.DisplayDevices.Where(x => x.EnetDevice!.IPAddress == request.IPAddress)
                        .Select(x => new { x.DeviceUUID, x.EnetDevice!.Port })
                        .ToListAsync(cancellationToken))
                        .Select(x => (x.DeviceUUID, x.Port)).ToList();
                }

                ValueList<string> existing = new();
                ValueList<string> created = new();
                foreach (var port in request.PortsSSHOpened.Distinct())
                {
                    var found = known.Where(x => x.port == port).Select(x => x.uuid).ToList();
                    if (found.Count > 0)
                    {
                        found.ForEach(existing.Add);
                        continue;
                    }
                    var device = await deviceService.CreateDeviceAsync(update =>
                    {
                        update.DeviceName = $"Display {request.IPAddress}:{port}";
                        update.DeviceCode = string.Empty;
                        update.DeviceNotes = "Found by a network scan";
                        update.ENet = enet =>
                        {
                            enet.IPAddress = request.IPAddress!;
                            enet.Port = port;
                            enet.PhysicalAddress = request.PhysicalAddress;
                        };
                    }, cancellationToken);
                    created.Add(device.DeviceUUID);
                    try
                    {
                        // A new display's version, resolution, MAC and time zone, as the remote calls need them.
                        await serviceProvider.GetRequiredService<IRemoteServiceV2>().RefreshDeviceDetailsAsync(device.DeviceUUID, RemoteServiceDefaults.RefreshDeviceDetailsTimeout, cancellationToken);
                    }
                    catch (Exception ex) when (!cancellationToken.IsCancellationRequested)
                    {
                        logger.LogWarning(ex, "Details of the new display {DeviceUUID} could not be read", device.DeviceUUID);
                    }
                }

                results.Add(new ScanRegisterDeviceResponseDTOV2
                {
                    Request = request,
                    ExitingDeviceUUIDs = existing,
                    NewDeviceUUIDs = created,
                    MissingDeviceUUIDs = known.Where(x => !request.PortsSSHOpened.Contains(x.port)).Select(x => x.uuid).ToValueList(),
                });
            }
            return [.. results];
        }

        public async Task<CreateScanJobResponseDTO> CreateScanJobAsync(string name, string notes, CreateScanJobRequestItemDTO[] items, CancellationToken cancellationToken = default)
        {
            var job = new ScanJobDALV2 { Name = name, Notes = notes };
            job.ScanReportItems.AddRange(items.SelectMany(item => item.HostNameOrIPAddresses.Select(host => new ScanJobItemDALV2
            {
                ScanJobUUID = job.ScanJobUUID,
                IPAddressOrHostName = host,
                Ports = item.Ports,
            })));
            using (var db = dbFactory.CreateDbContext())
            {
                db.ScanJobs.Add(job);
                await db.SaveChangesAsync(cancellationToken);
            }
            OnScanJobChanged(job.ScanJobUUID, CrudOperations.Create);
            return new CreateScanJobResponseDTO(job.ScanJobUUID);
        }

        public async Task<IReadOnlyList<GetScanJobHistoryResponseDTO>> GetScanJobHistoryAsync(CancellationToken cancellationToken = default)
        {
            using var db = dbFactory.CreateDbContext();
            var jobs = await db.ScanJobs.Include(x => x.ScanReportItems).OrderByDescending(x => x.CreatedUTC).ToListAsync(cancellationToken);
            return jobs.Select(MapHistory).ToList();
        }

        public async Task<GetScanJobHistoryResponseDTO> GetScanJobHistoryAsync(string ScanJobUUID, CancellationToken cancellationToken = default)
        {
            using var db = dbFactory.CreateDbContext();
            var job = await db.ScanJobs.Include(x => x.ScanReportItems).SingleOrDefaultAsync(x => x.ScanJobUUID == ScanJobUUID, cancellationToken)
                ?? throw new KeyNotFoundException($"Scan job {ScanJobUUID} was not found");
            return MapHistory(job);
        }

        private GetScanJobHistoryResponseDTO MapHistory(ScanJobDALV2 job)
        {
            var items = job.ScanReportItems;
            return new GetScanJobHistoryResponseDTO(
                job.ScanJobUUID,
                job.Name ?? string.Empty,
                job.Notes ?? string.Empty,
                job.CreatedUTC,
                job.FinishedUTC,
                items.Count == 0 ? 100 : 100.0 * items.Count(x => x.FinishedUTC is not null) / items.Count,
                items.Count,
                items.SelectMany(x => x.Ports).Distinct().Count(),
                items.Sum(x => x.NewDeviceUUIDs.Count),
                items.Sum(x => x.ExistingDeviceUUIDs.Count),
                items.Sum(x => x.MissingDeviceUUIDs.Count),
                runningJobs.ContainsKey(job.ScanJobUUID));
        }

        public async Task<IReadOnlyList<GetScanJobDetailsResponseDTO>> GetScanJobDetailsAsync(string ScanJobUUID, CancellationToken cancellationToken = default)
        {
            using var db = dbFactory.CreateDbContext();
            var items = await db.ScanJobItems.Where(x => x.ScanJobUUID == ScanJobUUID).ToListAsync(cancellationToken);
            return items.Select(x => new GetScanJobDetailsResponseDTO(x.ScanJobUUID, x.ScanJobItemUUID, x.IPAddressOrHostName, x.Ports, x.StartedUTC, x.FinishedUTC,
                x.SSHPorts, x.NewDeviceUUIDs, x.ExistingDeviceUUIDs, x.MissingDeviceUUIDs, x.RetryCount)).ToList();
        }

        public async Task RemoveScanJobAsync(string ScanJobUUID, CancellationToken cancellationToken = default)
        {
            await StopScanJobAsync(ScanJobUUID, cancellationToken);
            using (var db = dbFactory.CreateDbContext())
            {
                await db.ScanJobItems.Where(x => x.ScanJobUUID == ScanJobUUID).ExecuteDeleteAsync(cancellationToken);
                await db.ScanJobs.Where(x => x.ScanJobUUID == ScanJobUUID).ExecuteDeleteAsync(cancellationToken);
            }
            OnScanJobChanged(ScanJobUUID, CrudOperations.Delete);
        }

        /// <summary>
        /// Runs the job in the background: each item not yet finished is scanned, its displays
        /// registered, and its result stored; the job is marked finished at the end.
        /// </summary>
        public Task StartScanJobAsync(string ScanJobUUID, CancellationToken cancellationToken = default)
        {
            var cts = new CancellationTokenSource();
            if (!runningJobs.TryAdd(ScanJobUUID, cts))
            {
                cts.Dispose();
                return Task.CompletedTask;
            }
            OnScanJobChanged(ScanJobUUID, CrudOperations.Update);
            _ = Task.Run(async () =>
            {
                try
                {
                    await RunScanJobAsync(ScanJobUUID, cts.Token);
                    await MarkScanJobFinishAsync(ScanJobUUID, CancellationToken.None);
                }
                catch (OperationCanceledException)
                {
                    logger.LogInformation("Scan job {ScanJobUUID} was stopped", ScanJobUUID);
                }
                catch (Exception ex)
                {
                    logger.LogError(ex, "Scan job {ScanJobUUID} failed", ScanJobUUID);
                }
                finally
                {
                    runningJobs.TryRemove(ScanJobUUID, out _);
                    cts.Dispose();
                    OnScanJobChanged(ScanJobUUID, CrudOperations.Update);
                }
            }, CancellationToken.None);
            return Task.CompletedTask;
        }

        private async Task RunScanJobAsync(string scanJobUUID, CancellationToken cancellationToken)
        {
            List<ScanJobItemDALV2> items;
            using (var db = dbFactory.CreateDbContext())
            {
                items = await db.ScanJobItems.Where(x => x.ScanJobUUID == scanJobUUID && x.FinishedUTC == null).ToListAsync(cancellationToken);
            }
            foreach (var item in items)
            {
                cancellationToken.ThrowIfCancellationRequested();
                var started = DateTime.UtcNow;
                var ports = item.Ports.Count > 0 ? item.Ports.ToArray() : GetDefaultPorts();
                var scan = await ScanAsync(item.IPAddressOrHostName, ports, MAX_PARALLEL_PORTS, cancellationToken);
                var registered = scan.ScanStatus == ScanStatusesV2.Success && scan.PortsSSHOpened.Length > 0
                    ? (await RegisterDevicesAsync([new ScanRegisterDeviceRequestDTOV2 { IPAddress = scan.IPAddress, PhysicalAddress = scan.PhysicalAddress, PortsSSHOpened = scan.PortsSSHOpened }], cancellationToken)).Single()
                    : new ScanRegisterDeviceResponseDTOV2();
                await UpdateScanJobItemsAsync([new SetScanJobDetailsRequestDTO(scanJobUUID, item.ScanJobItemUUID, started, DateTime.UtcNow,
                    scan.PortsSSHOpened, registered.NewDeviceUUIDs, registered.ExitingDeviceUUIDs, registered.MissingDeviceUUIDs,
                    scan.ScanStatus == ScanStatusesV2.Success ? item.RetryCount : item.RetryCount + 1)], cancellationToken);
            }
        }

        public Task StopScanJobAsync(string ScanJobUUID, CancellationToken cancellationToken = default)
        {
            if (runningJobs.TryGetValue(ScanJobUUID, out var cts))
            {
                cts.Cancel();
            }
            return Task.CompletedTask;
        }

        public async Task MarkScanJobFinishAsync(string ScanJobUUID, CancellationToken cancellationToken = default)
        {
            using (var db = dbFactory.CreateDbContext())
            {
                await db.ScanJobs.Where(x => x.ScanJobUUID == ScanJobUUID)
                    .ExecuteUpdateAsync(x => x.SetProperty(job => job.FinishedUTC, DateTime.UtcNow), cancellationToken);
            }
            OnScanJobChanged(ScanJobUUID, CrudOperations.Update);
        }

        public async Task UpdateScanJobItemsAsync(SetScanJobDetailsRequestDTO[] requests, CancellationToken cancellationToken = default)
        {
            using (var db = dbFactory.CreateDbContext())
            {
                foreach (var request in requests)
                {
                    var item = await db.ScanJobItems.SingleAsync(x => x.ScanJobItemUUID == request.ScanJobItemUUID, cancellationToken);
                    item.StartedUTC = request.StartedUTC ?? item.StartedUTC;
                    item.FinishedUTC = request.FinishedUTC;
                    item.SSHPorts = request.SSHPorts;
                    item.NewDeviceUUIDs = request.NewDeviceUUIDs;
                    item.ExistingDeviceUUIDs = request.ExistingDeviceUUIDs;
                    item.MissingDeviceUUIDs = request.MissingDeviceUUIDs;
                    item.RetryCount = request.RetryCount;
                }
                await db.SaveChangesAsync(cancellationToken);
            }
            OnScanJobItemChanged(requests.Select(x => new ScanJobItemContentChangedEventArgDTO(x.ScanJobUUID, x.ScanJobItemUUID, CrudOperations.Update)).ToArray(), WithParentUpdate: true);
        }

        public void OnScanJobChanged(string scanjobUUID, CrudOperations crud) =>
            asyncEventHandlerScanJobChanged.Raise([new ScanJobContentChangedEventArgDTO(scanjobUUID, crud)]);

        public void OnScanJobChanged(ScanJobContentChangedEventArgDTO[] items) => asyncEventHandlerScanJobChanged.Raise(items);

        public void OnScanJobItemChanged(ScanJobItemContentChangedEventArgDTO[] items, bool WithParentUpdate)
        {
            asyncEventHandlerScanJobItemChanged.Raise(items);
            if (WithParentUpdate)
            {
                OnScanJobChanged(items.Select(x => x.ScanJobUUID).Distinct().Select(x => new ScanJobContentChangedEventArgDTO(x, CrudOperations.Update)).ToArray());
            }
        }

        public async Task FlushAsync(CancellationToken none = default)
        {
            await asyncEventHandlerScanJobChanged.FlushAsync();
            await asyncEventHandlerScanJobItemChanged.FlushAsync();
        }

        public void Dispose()
        {
            foreach (var cts in runningJobs.Values)
            {
                cts.Cancel();
            }
            asyncEventHandlerScanJobChanged.Dispose();
            asyncEventHandlerScanJobItemChanged.Dispose();
        }
    }
}
