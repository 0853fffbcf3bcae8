/*
 * Registers the client's services in a dependency injection container and provides two helpers:
 * one that opens a connection context to a device, and one that checks a device's clock against
 * this server's. Most services are registered as one concrete singleton, with each of their
 * interfaces resolved through a factory that returns that same instance, so all the interfaces
 * share one object's state. Registration order does not matter for lambdas that resolve other
 * services, because they run only when the service is first requested. DeviceTimeCheck is built
 * through ElitePITotalClientFactory, configured with its With… methods, and then run with
 * UpdateTimeIfNeededAsync. Each attempt looks up the device, opens a Context through the factory,
 * pings the device, and sets the device's clock only when the drift is more than 30 seconds.
 */
using ZenroRo.Core.Tools;
using ZenroRo.Core.Tools.Abstractions;
using ZenroRo.Core.Tools.Abstractions.IO;
using ZenroRo.Core.Tools.IO;
using ZenroRo.Drawing;
using ZenroRo.Drawing.Abstractions;
using ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;
using ZenroRo.ElitePI.DesignerV2.StorageProviders;
using ZenroRo.Elite.Concrete.PersistenceServicesV2;
using ZenroRo.Elite.TotalClient.Abstractions;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;
using ZenroRo.Elite.TotalClient.Abstractions.DeviceV2;
using ZenroRo.Elite.TotalClient.Abstractions.ENETv2;
using ZenroRo.Elite.TotalClient.Abstractions.Graph;
using ZenroRo.Elite.TotalClient.Abstractions.GroupsV2;
using ZenroRo.Elite.TotalClient.Abstractions.LoggingV2;
using ZenroRo.Elite.TotalClient.Abstractions.Networks;
using ZenroRo.Elite.TotalClient.Abstractions.NotificationV2;
using ZenroRo.Elite.TotalClient.Abstractions.PersistenceServicesV2;
using ZenroRo.Elite.TotalClient.Abstractions.RemoteServicesV2;
using ZenroRo.Elite.TotalClient.Abstractions.ScannerV2;
using ZenroRo.Elite.TotalClient.Abstractions.SubscriptionsV2;
using ZenroRo.Elite.TotalClient.DAL.DeviceModel;
using ZenroRo.Elite.TotalClient.DesignCollectionsV2;
using ZenroRo.Elite.TotalClient.DesignCollectionsV2.EditorV2;
using ZenroRo.Elite.TotalClient.DeviceV2;
using ZenroRo.Elite.TotalClient.ENETV2;
using ZenroRo.Elite.TotalClient.Graphs;
using ZenroRo.Elite.TotalClient.GroupsV2;
using ZenroRo.Elite.TotalClient.Manager;
using ZenroRo.Elite.TotalClient.NetworksV2;
using ZenroRo.Elite.TotalClient.NotificationV2;
using ZenroRo.Elite.TotalClient.RemoveServiceV2;
using ZenroRo.Elite.TotalClient.ScannerV2;
using ZenroRo.Elite.TotalClient.Services;
using ZenroRo.Elite.TotalClient.SubscriptionsV2;
using ZenroRo.NetworkDiscovery.Abstractions;
using ZenroRo.NetworkDiscovery.Concrete;
using ZenroRo.Network.SSHHelper;
using ZenroRo.Network.SSHHelper.RenciImpl;
using ZenroRo.Video.Common;
using Microsoft.EntityFrameworkCore;


using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Caching.Memory;

using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using System;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using ZenroRo.Elite.TotalClient.Abstractions.ElitePlus.LiveData;
using ZenroRo.Elite.TotalClient.ElitePlus.LiveData;
using Microsoft.Extensions.Http;

namespace ZenroRo.Elite.TotalClient
{
    /// <summary>
    /// This class assist with setting up all the default elements that are needed to use the ECM
    /// </summary>
    public static class EliteCarpenterV2
    {
        /// <summary>
        /// Adds the ECM memory logger.
        /// </summary>
        /// <param name="builder">The builder.</param>
        /// <returns></returns>
        public static ILoggingBuilder AddECMMemoryLogger(this ILoggingBuilder builder)
        {
            // Added alongside any other ILoggerProvider registrations, so the logging factory
            // writes to this provider as well as to the existing ones.
            builder.Services.AddSingleton<ILoggerProvider, ECMLoggerProvider>();
            return builder;
        }

        public static IServiceCollection AddEliteServicesUnitTestingOnlyV2(this IServiceCollection serviceCollection)
        {
            // Passing null takes the branch further down that sets
            // PersistenceServiceOptions.BasePath to "." instead of binding it from configuration.
            return serviceCollection.AddEliteServicesV2(null);
        }


        /// <summary>
        /// This funcion adds the default services for the EliteTotalClient, we recommend using this, if you want your own adjustments, you can do all steps in this funciton but you have to set this up manually.
        /// </summary>
        /// <param name="serviceCollection">serviceCollection</param>
        /// <param name="configuration">configuration, or null to use the default persistence options</param>
        /// <returns></returns>
        public static IServiceCollection AddEliteServicesV2(this IServiceCollection serviceCollection,
            IConfiguration configuration)
        {
            // Microsoft memory Cache
            serviceCollection.AddMemoryCache();

            // With a singleton lifetime, the options, and so the connection string, are built
            // once. IPersistenceService is registered later in this method, which still works
            // because this lambda runs only when the factory is first resolved.
            serviceCollection.AddDbContextFactory<DeviceModelContext>((serviceProvider, options) =>
            {
                // The variable holds the persistence service, not a path; the database file
                // location comes from its GetDeviceModelDBPath.
                var path = serviceProvider.GetRequiredService<IPersistenceService>();
                var sqliteConnectionStringBuilder = new SqliteConnectionStringBuilder
                {
                    DataSource = path.GetDeviceModelDBPath(),
                    Cache = SqliteCacheMode.Shared
                };

                // Shared cache mode lets connections opened in this process to the same file use
                // one SQLite cache.
                options.UseSqlite(sqliteConnectionStringBuilder.ConnectionString);
            }, ServiceLifetime.Singleton);



            //Elite TotalClient Factory

            serviceCollection.AddSingleton<ElitePITotalClientFactory>();

            //Logging Services
            serviceCollection.AddSingleton<LoggerServiceV2>();
            // The forwarding lambda makes this interface return the same LoggerServiceV2 instance
            // as the concrete registration; a plain type mapping would create a second, separate
            // instance.
            serviceCollection.AddSingleton<ILogViewerServiceV2>(x => x.GetRequiredService<LoggerServiceV2>());
            serviceCollection.AddSingleton<ILoggerPublisherServiceV2>(x => x.GetRequiredService<LoggerServiceV2>());

            //Remote Services
            serviceCollection.AddSingleton<RemoveServiceV2.RemoteServiceV2>();
            // Both RemoteServiceV2 and the concurrent variant can be resolved by their concrete
            // types, but only the concurrent one is returned for IRemoteServiceV2.
            serviceCollection.AddSingleton<RemoveServiceV2.ConcurrentRemoteServiceV2>();
            serviceCollection.AddSingleton<IRemoteServiceV2>(x => x.GetRequiredService<ConcurrentRemoteServiceV2>());
            

            // Device Services
            serviceCollection.AddSingleton<DeviceServiceV2>();
            // These three interfaces all resolve to the one DeviceServiceV2 instance, so events
            // published through one are seen by users of the others.
            serviceCollection.AddSingleton<IDeviceServiceV2>(x => x.GetRequiredService<DeviceServiceV2>());
            serviceCollection.AddSingleton<IDeviceEventPublisherServiceV2>(x => x.GetRequiredService<DeviceServiceV2>());
            serviceCollection.AddSingleton<IDeviceAdvancedServiceV2>(x => x.GetRequiredService<DeviceServiceV2>());

            // Device Group Services
            serviceCollection.AddSingleton<DeviceGroupServiceV2>();
            serviceCollection.AddSingleton<IDeviceGroupServiceV2>(x => x.GetRequiredService<DeviceGroupServiceV2>());
            serviceCollection.AddSingleton<IDeviceGroupEventPublisherServiceV2>(x => x.GetRequiredService<DeviceGroupServiceV2>());

            // Graph Service.
            serviceCollection.AddSingleton<GraphService>();
            serviceCollection.AddSingleton<IGraphService>(x => x.GetRequiredService<GraphService>());

            //Subnet Subscriptions
            serviceCollection.AddSingleton<SubscriptionServiceV2>();
            serviceCollection.AddSingleton<ISubscriptionServiceV2>(x => x.GetRequiredService<SubscriptionServiceV2>());
            serviceCollection.AddSingleton<ISubscriptionEventPublisherServiceV2>(x => x.GetRequiredService<SubscriptionServiceV2>());

            //NetworkRange and Networkaddress
            serviceCollection.AddSingleton<NetworkRangeServiceV2>();
            serviceCollection.AddSingleton<INetworkRangeServiceV2>(x => x.GetRequiredService<NetworkRangeServiceV2>());
            serviceCollection.AddSingleton<INetworkRangeEventPublisherServiceV2>((x) => x.GetRequiredService<NetworkRangeServiceV2>());
        
            // Mapped straight from interface to type, so this service can be reached only through
            // INetworkAddressServiceV2.
            serviceCollection.AddSingleton<INetworkAddressServiceV2,NetworkAddressServiceV2>();
            


            //Scanning Service
            serviceCollection.AddSingleton<ScanningServiceV2>();
            serviceCollection.AddSingleton<IScanningServiceV2>(x => x.GetRequiredService<ScanningServiceV2>());
            serviceCollection.AddSingleton<IScanningServiceEventPublisherServiceV2>(x => x.GetRequiredService<ScanningServiceV2>());

            //DesignCollections
            serviceCollection.AddSingleton<DesignCollectionServiceV2>();
            serviceCollection.AddSingleton<IDesignCollectionServiceV2>(x => x.GetRequiredService<DesignCollectionServiceV2>());
            serviceCollection.AddSingleton<IDesignCollectionEventPublisherServiceV2>(x => x.GetRequiredService<DesignCollectionServiceV2>());
            serviceCollection.AddSingleton<IDesignCollectionAdvancedServiceV2>(x => x.GetRequiredService<DesignCollectionServiceV2>());

            //ENET Services
            serviceCollection.AddSingleton<ENETServiceV2>();
            serviceCollection.AddSingleton<IENETServiceV2>(x => x.GetRequiredService<ENETServiceV2>());
            serviceCollection.AddSingleton<IENETEventPublisherServiceV2>(x => x.GetRequiredService<ENETServiceV2>());

            //Design Collecions Editor Service
            serviceCollection.AddSingleton<DesignCollectionEditorServiceV2>();
            serviceCollection.AddSingleton<ConcurrentDesignCollectionEditorServiceV2>();
            // Only the concurrent editor is exposed through the interface;
            // DesignCollectionEditorServiceV2 can still be resolved by its concrete type.
            serviceCollection.AddSingleton<IDesignCollectionEditorServiceV2>(x => x.GetRequiredService<ConcurrentDesignCollectionEditorServiceV2>());

            serviceCollection.AddSingleton<MediaServiceV2>();
            serviceCollection.AddSingleton<IMediaServiceV2>(x => x.GetRequiredService<MediaServiceV2>());


            //ElitePlus Services
            serviceCollection.AddSingleton<ILiveDataAPI>(x =>
            {
                // IConfiguration and IHttpClientFactory are not registered in this method, so the
                // host must provide them, or GetRequiredService throws when ILiveDataAPI is first
                // resolved.
                var config = x.GetRequiredService<IConfiguration>();
                // The configuration indexer returns null when the key is absent, and that value is
                // passed to LiveDataAPI unchanged.
                var mainEliteplusUri = config["ECMSettings:MainElitePlusUri"];
                var clientfactory = x.GetRequiredService<IHttpClientFactory>();
                // Because the registration is a singleton, this HttpClient is created once and
                // kept for the life of the container.
                return new LiveDataAPI(clientfactory.CreateClient(), mainEliteplusUri);
            });











            serviceCollection.AddSingleton<ITempFileService, TempFileService>();


            // BrowserTimeProvider Services
            serviceCollection.AddScoped<BrowserTimeProvider>();
            // One browser clock per circuit, so the zone the browser reports is kept for the session.
            serviceCollection.AddScoped<IBrowserTimeProvider>(x => x.GetRequiredService<BrowserTimeProvider>());
            // Each resolution of TimeProvider creates a new BrowserTimeProvider, separate from the
            // scoped instance above. Code that needs the per-circuit instance must ask for
            // IBrowserTimeProvider or BrowserTimeProvider.
            serviceCollection.AddTransient<TimeProvider>(x => new BrowserTimeProvider());



            //Drawing Service
            serviceCollection.AddSingleton<DrawingServiceV2>();
            serviceCollection.AddSingleton<IDrawingServiceV2>(x => x.GetRequiredService<DrawingServiceV2>());


            serviceCollection.AddSingleton<ImageFormatter>();
            serviceCollection.AddSingleton<IImageFormatter>(x => x.GetRequiredService<ImageFormatter>());

            serviceCollection.AddSingleton<INotificationServiceV2, NotificationServiceV2>();

            serviceCollection.AddSingleton<IDeepLinkingServiceV2, DeepLinkingServiceV2>();



            //Add the FFMPeg Factory and Video Processing SErvies
            serviceCollection.AddSingleton<IFFmpegFactory, FFmpegFactory>();

            //add network and ssh Libraries
            serviceCollection.AddSingleton<SSHClientContextFactory>();

            // Mapped from interface to type, so resolving ISSHClientContextFactory gives a
            // different instance from resolving SSHClientContextFactory directly.
            serviceCollection.AddSingleton<ISSHClientContextFactory, SSHClientContextFactory>();

            //Network Discovery Services that we wrote
            serviceCollection.AddSingleton<NetworkDiscoveryService>();
            serviceCollection.AddSingleton<INetworkDiscoveryService>(
                x => x.GetRequiredService<NetworkDiscoveryService>());
            serviceCollection.AddSingleton<INetworkDiscoveryPublisherService>(x => x.GetRequiredService<NetworkDiscoveryService>());
            //make this a hosted service
            serviceCollection.AddHostedService(x => x.GetRequiredService<NetworkDiscoveryService>());

            // Without configuration, BasePath is set to "." and the other options keep their
            // defaults. With configuration, the options are bound from the section named
            // "PersistenceServiceOptions".
            if (configuration == null) {
                serviceCollection.AddOptions<PersistenceServiceOptions>().Configure(options => 
                {
                    options.BasePath = ".";
}                );
            } else {
                serviceCollection.Configure<PersistenceServiceOptions>(configuration.GetSection(nameof(PersistenceServiceOptions)));
            }

           

            serviceCollection.AddSingleton<PersistenceService>();
            // As with the SSH factory, the interface registration creates its own
            // PersistenceService instance rather than returning the concrete singleton.
            serviceCollection.AddSingleton<IPersistenceService, PersistenceService>();


            //Device Version and Design Conversion Services
            serviceCollection.AddSingleton<DeviceVersionServiceV2>();
            serviceCollection.AddSingleton<IDeviceVersionServiceV2>(x => x.GetRequiredService<DeviceVersionServiceV2>());
            serviceCollection.AddSingleton<IEliteDesignToDrawingConverter, EliteToDraw>();









            return serviceCollection;
        }


        
    }

    /// <summary>
    /// Creates connected Context objects and DeviceTimeCheck builders; the factory itself holds no
    /// state.
    /// </summary>
    public class ElitePITotalClientFactory
    {
        /// <summary>
        /// The Context is initialized and then asked whether it is connected. A failed connection
        /// is only logged at debug level and the Context is still returned, so callers must check
        /// it themselves. Cancellation and socket errors are wrapped in
        /// TotalClientCannotConnectException. Any other exception is logged as an error and
        /// rethrown with its original stack. The exception filter lets a
        /// TotalClientCannotConnectException pass through without that error log.
        /// </summary>
        public async Task<Context> CreateAsync(ILoggerFactory loggerFactory, IServiceProvider serviceProvider, ConnectionInfo connectionInfo, CancellationToken cancellationToken)
        {
            var temp = new Context(loggerFactory, serviceProvider,  connectionInfo);

            var log = loggerFactory.CreateLogger<ElitePITotalClientFactory>();

            try
            {

                await temp.OnInitializedAsync(cancellationToken);

                var conn = await temp.IsConnectedAsync();

                if(!conn)
                {
                    log.LogDebug($"ElitePITotalClientFactory created a Context that Failed to connect to SSH {connectionInfo.Address}:{connectionInfo.Port}");
                }


                return temp;


            }
            catch (OperationCanceledException oce)
            {
                log.LogDebug(oce, "Socket Exception, failed to create context before opertion was cancelled.");
                throw new TotalClientCannotConnectException("Socket Exception, failed to create context before opertion was cancelled.", oce);
            }
            catch (System.Net.Sockets.SocketException se)
            {
                log.LogDebug(se, "Socket Exception, failed to create context");
                throw new TotalClientCannotConnectException("Socket Exception, failed to create context", se);
            }
            catch (Exception e) when (e is not TotalClientCannotConnectException)
            {
                log.LogError(e, "Failed to create context");

                throw;
            }
        }

        /// <summary>
        /// A check of a display's clock against this server's, set up with the calls that follow and
        /// run by <see cref="DeviceTimeCheck.UpdateTimeIfNeededAsync"/>.
        /// </summary>
        public DeviceTimeCheck CreateAsync(ILoggerFactory loggerFactory, IServiceProvider serviceProvider, string deviceUUID) =>
            new(this, loggerFactory, serviceProvider, deviceUUID);
    }

    /// <summary>
    /// Pings a display and, when its clock is more than 30 seconds away from this server's time in
    /// the display's zone, sets it. Failed attempts are tried again, up to three in all.
    /// </summary>
    public class DeviceTimeCheck(ElitePITotalClientFactory factory, ILoggerFactory loggerFactory, IServiceProvider serviceProvider, string deviceUUID)
    {
        /// <summary>
        /// The comparison below uses &lt;=, so a drift of exactly 30 seconds does not cause an
        /// update.
        /// </summary>
        private const int MAX_TIME_DRIFT_ALLOWED_SECONDS = 30;
        /// <summary>
        /// This counts all attempts, the first one included, so there are at most two retries.
        /// </summary>
        private const int MAX_ATTEMPTS = 3;

        /// <summary>
        /// With the infinite default, CancelAfter schedules nothing, and an attempt ends only when
        /// it finishes or when the caller's token is cancelled.
        /// </summary>
        private TimeSpan attemptTimeout = Timeout.InfiniteTimeSpan;
        /// <summary>
        /// Called only after a successful attempt, with the total time across all attempts.
        /// </summary>
        private Action<TimeSpan>? reportDuration;
        private ILogger? logger;

        /// <summary>
        /// Sets only the per-attempt timeout; the number of attempts stays fixed at MAX_ATTEMPTS.
        /// </summary>
        public DeviceTimeCheck WithRetry(TimeSpan timeoutPerAttempt)
        {
            attemptTimeout = timeoutPerAttempt;
            return this;
        }

        /// <summary>
        /// Sets the duration callback and the logger used for failed attempts; without this call,
        /// failed attempts are retried without being logged.
        /// </summary>
        public DeviceTimeCheck WithTimeSpeed(Action<TimeSpan> effectiveDuration, ILogger logger)
        {
            reportDuration = effectiveDuration;
            this.logger = logger;
            return this;
        }

        /// <summary>
        /// Failures on attempts 1 and 2 are logged and retried, unless the caller's token is
        /// cancelled. A failure on attempt 3 fails the filter and propagates. A per-attempt timeout
        /// cancels only the linked token, so it is retried like any other error. For example, if
        /// attempt 1 times out after 5 s and attempt 2 succeeds after 1 s, Duration is about 6 s.
        /// </summary>
        public async Task<UpdateTimeIfNeededResponse> UpdateTimeIfNeededAsync(CancellationToken cancellationToken)
        {
            var stopwatch = System.Diagnostics.Stopwatch.StartNew();
            for (var attempt = 1; ; attempt++)
            {
                // A new linked source for each attempt gives every attempt a fresh timeout. The
                // using disposes the source at the end of each loop iteration.
                using var attemptCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
                attemptCts.CancelAfter(attemptTimeout);
                try
                {
                    var response = await CheckOnceAsync(attemptCts.Token);
                    reportDuration?.Invoke(stopwatch.Elapsed);
                    // CheckOnceAsync returns TimeSpan.Zero as the duration; the with expression
                    // replaces it with the total elapsed time.
                    return response with { Duration = stopwatch.Elapsed };
                }
                catch (Exception ex) when (attempt < MAX_ATTEMPTS && !cancellationToken.IsCancellationRequested)
                {
                    logger?.LogDebug(ex, "Time check of {DeviceUUID} failed on attempt {Attempt}", deviceUUID, attempt);
                }
            }
        }

        private async Task<UpdateTimeIfNeededResponse> CheckOnceAsync(CancellationToken cancellationToken)
        {
            // The device is looked up again on every attempt. An IP string that cannot be parsed
            // makes IPAddress.Parse throw FormatException, which counts as a failed attempt.
            var device = await serviceProvider.GetRequiredService<IDeviceServiceV2>().GetDeviceAsync(deviceUUID, cancellationToken);
            var connectionInfo = new ConnectionInfo() { Address = System.Net.IPAddress.Parse(device.ENet.IPAddress), Port = device.ENet.Port };
            // Disposed when this attempt ends, whether it succeeds or throws.
            using var context = await factory.CreateAsync(loggerFactory, serviceProvider, connectionInfo, cancellationToken);

            var ping = await context.CommandSet1!.PingAsync(cancellationToken);
            // Uses the zone the device reports if that ID exists on this server; otherwise it
            // falls back to the zone derived from the ping response wrapper.
            var zone = ping.TimeZone is not null && TimeZoneInfo.TryFindSystemTimeZoneById(ping.TimeZone.Id, out var found) ? found : ((IResponseWrapper<object>)ping).GetTimeZone();
            var serverTimeInDeviceZone = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, zone);
            // A positive drift means the device is ahead. For example, a device reading 10:00:45
            // against a server time of 10:00:00 in its zone gives +45 s, which triggers an update,
            // while 10:00:20 gives +20 s and does not.
            var drift = ping.When - serverTimeInDeviceZone;
            if (Math.Abs(drift.TotalSeconds) <= MAX_TIME_DRIFT_ALLOWED_SECONDS)
            {
                // No command is sent; the measured drift is still reported to the caller.
                return new UpdateTimeIfNeededResponse(false, drift, TimeSpan.Zero);
            }

            // The format gives the full month name, a two-digit day, and a 12-hour time with an
            // AM/PM designator. With no culture argument, ToString uses the server's current
            // culture for the month name and the designator.
            await context.CommandSet1.UpdateTimeAsync(serverTimeInDeviceZone.ToString("MMMM dd, yyyy hh:mm:ss tt"), cancellationToken);
            // The drift reported is the one measured before the update.
            return new UpdateTimeIfNeededResponse(true, drift, TimeSpan.Zero);
        }
    }
}
