/*
 * Listens for UDP broadcasts on port 5678, turns each one into a DiscoveryDTO, and keeps the
 * latest entry per MAC address for callers of GetDiscoveredAsync. StartAsync builds the retry
 * pipeline before the host starts ExecuteAsync, whose receive loop depends on it. Each stored
 * advertisement raises DiscoveryPublished through a one-second throttled handler. A constructor
 * subscription then forwards every DiscoveryPublished delivery to SomethingChanged.
 */
using ZenroRo.Core.Tools;
using ZenroRo.Core.Tools.AsyncEvent;
using ZenroRo.Core.Tools.Collections;
using ZenroRo.NetworkDiscovery.Abstractions;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Polly;
using Polly.Retry;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;


namespace ZenroRo.NetworkDiscovery.Concrete;

public class NetworkDiscoveryService : BackgroundService, INetworkDiscoveryService, ISimpleRefreshEvent, INetworkDiscoveryPublisherService
{
    private readonly ILogger<NetworkDiscoveryService> logger;
    /// <summary>
    /// Typed so that single DiscoveryPublishedEventArgDTO items go in and subscribers receive
    /// DiscoveryPublishedEventArgDTO arrays; it is disposed in StopAsync.
    /// </summary>
    private readonly Core.Tools.AsyncEventWithThrottle.AsyncEventHandlerWithThrottle<
        DiscoveryPublishedEventArgDTO, DiscoveryPublishedEventArgDTO[]
        > asyncEventHandlerDiscoveryPublished;

    const int UDP_PORT = 5678;

    public NetworkDiscoveryService(ILogger<NetworkDiscoveryService> logger)
    {
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));

        // let's make it less spammy when a few updates happen around the same time
        this.asyncEventHandlerDiscoveryPublished = new Core.Tools.AsyncEventWithThrottle.AsyncEventHandlerWithThrottle<
            DiscoveryPublishedEventArgDTO, DiscoveryPublishedEventArgDTO[]
        >(a => a, TimeSpan.FromSeconds(1));

        
        // Bridges the throttled event to the parameterless SomethingChanged event, passing
        // EventArgs.Empty instead of the batch.
        this.DiscoveryPublished += async (a, b) =>
        {
            await this.SomethingChanged.InvokeAsync(a, EventArgs.Empty);
        };
    }

    /// <summary>
    /// Stays null until StartAsync runs; the receive loop dereferences it, so StartAsync must come
    /// before ExecuteAsync.
    /// </summary>
    private Polly.ResiliencePipeline? pipeline;

    public event Core.Tools.AsyncEvent.AsyncEventHandler? SomethingChanged;
    public event Core.Tools.AsyncEvent.AsyncEventHandler<DiscoveryPublishedEventArgDTO[]>? DiscoveryPublished
    {
        add => this.asyncEventHandlerDiscoveryPublished.Event += value;
        remove => this.asyncEventHandlerDiscoveryPublished.Event -= value;
    }
 
    public void OnDiscoveryPublished(DiscoveryPublishedEventArgDTO item)
        => this.asyncEventHandlerDiscoveryPublished.Raise(item);


    /// <summary>
    /// Keyed by MAC address, so a repeat advertisement from the same device replaces its older
    /// entry instead of adding one.
    /// </summary>
    readonly ConcurrentDictionary<string, DiscoveryDTO> _serviceData = new();

    public Task<ValueList<DiscoveryDTO>> GetDiscoveredAsync(CancellationToken cancellationToken)
    {
        // Returns a point-in-time array copy of the values, already completed, so later updates do
        // not change the returned list.
        return Task.FromResult((ValueList<DiscoveryDTO>)_serviceData.Values.ToArray());
    }


    /// <summary>
    /// Called by the receive loop and also open to outside publishers; a null or whitespace MAC
    /// throws before anything is stored or raised.
    /// </summary>
    public Task PublishDiscoveredAsync(DiscoveryDTO tlvWrapper, CancellationToken cancellationToken)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(tlvWrapper.MACAddress);

        _serviceData.AddOrUpdate(tlvWrapper.MACAddress, tlvWrapper, (x, y) => tlvWrapper);

        OnDiscoveryPublished(new DiscoveryPublishedEventArgDTO(tlvWrapper));

        return Task.CompletedTask;
    }



    protected override Task ExecuteAsync(CancellationToken stoppingToken)
    {
        // Task.Run moves the whole receive loop onto the thread pool, so ExecuteAsync returns at
        // once.
        return Task.Run(async () =>
        {
            await DoWorkFindMikrotikNeighbors(stoppingToken);
        });
    }



    public class MNDPHelper
    {
        /// <summary>
        /// Reads repeated entries of a 2-byte type, a 2-byte length and that many data bytes until
        /// PeekChar reports end of stream.
        /// </summary>
        public static TLV[] Read(BinaryReader binary_reader)
        {
            var dataset = new List<TLV>();

            while (binary_reader.PeekChar() != -1)
            {
                var type_a = binary_reader.ReadBytes(2);

                // The fields are big-endian; reversing lets BitConverter read them correctly on
                // little-endian hosts, e.g. bytes 00 05 become type 5.
                Array.Reverse(type_a);
                var type = BitConverter.ToUInt16(type_a, 0);

                var length_a = binary_reader.ReadBytes(2);

                Array.Reverse(length_a);
                var length = BitConverter.ToUInt16(length_a, 0);

                var data = binary_reader.ReadBytes(length);

                TLV tlv = new TLV((TLVType)type, length, data);

                dataset.Add(tlv);

            }

            return dataset.ToArray();
        }
    }


    public async Task DoWorkFindMikrotikNeighbors(CancellationToken stoppingToken)
    {
        var updclient = new UdpClient();

        try
        {
            updclient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.IpTimeToLive, true);

            updclient.ExclusiveAddressUse = false;
            // ExclusiveAddressUse has to be set before Bind to take effect.
            updclient.Client.Bind(new IPEndPoint(IPAddress.Any, UDP_PORT));

            while (!stoppingToken.IsCancellationRequested)
            {
                // Any exception other than cancellation escapes this callback and makes the
                // pipeline retry with growing delays; a normal pass just loops to the next
                // datagram.
                await this.pipeline.ExecuteAsync(async context =>
                {
                    try
                    {
                        var receliveResult = await updclient.ReceiveAsync(stoppingToken);

                        TLV[] tlvs;
                        using (var ms = new MemoryStream(receliveResult.Buffer))
                        using (var br = new BinaryReader(ms))
                        {
                            // The first four bytes of each datagram are skipped and never used;
                            // TLV parsing starts after them.
                            var some_string_bytes = br.ReadBytes(4);
                            tlvs = MNDPHelper.Read(br);
                        }

                        // Stamps the entry with the UTC receive time and the sender's IP address
                        // as text.
                        var tlvWrapper = new DiscoveryDTO(tlvs, DateTime.UtcNow, receliveResult.RemoteEndPoint.Address.ToString());

                        // Only advertisements carrying both a MAC and an IPv4 address are stored;
                        // the rest are logged at debug level and dropped.
                        if (tlvWrapper.MACAddress != null)
                        {
                            if (tlvWrapper.IPv4Address != null)
                            {
                                await PublishDiscoveredAsync(tlvWrapper, stoppingToken);
                            }
                            else
                            {
                                logger.LogDebug("Neighbor advertisement didn't include a IPV4 Address.  Being ignored. \n {1}", tlvWrapper.ToString());
                            }
                        }
                        else
                        {
                            logger.LogDebug("Neighbor advertisement didn't include a MAC Address.  Being ignored. \n {1}", tlvWrapper.ToString());
                        }


                    }
                    catch (OperationCanceledException) { }
                    catch (Exception ex)
                    {
                        logger.LogWarning(ex, "FindMikrotikNeighbors");
                        // Rethrown after logging so the retry strategy sees the failure.
                        throw;
                    }

                }, stoppingToken);
            }

        }
        finally
        {
            updclient?.Dispose();
        }

    }

    public override Task StartAsync(CancellationToken cancellationToken)
    {
        ResiliencePipelineBuilder builder = new ResiliencePipelineBuilder();

        RetryStrategyOptions? retryStrategyOptions = null;

        // Retries every non-cancellation exception with jittered exponential backoff from one
        // second and no practical attempt limit, so a failing socket keeps being retried until
        // shutdown.
        retryStrategyOptions = new RetryStrategyOptions
        {
            ShouldHandle = new PredicateBuilder()
                .Handle<Exception>(ex => ex is not OperationCanceledException),
            BackoffType = DelayBackoffType.Exponential,
            UseJitter = true,
            MaxRetryAttempts = Int32.MaxValue,
            Delay = TimeSpan.FromSeconds(1)
        }; ;

        builder.AddRetry(retryStrategyOptions);

        this.pipeline = builder.Build();

        return base.StartAsync(cancellationToken);
    }

    public override Task StopAsync(CancellationToken cancellationToken)
    {
        // Disposed before the base stop waits for the loop, so no further throttled events go out
        // during shutdown.
        this.asyncEventHandlerDiscoveryPublished?.Dispose();

        return base.StopAsync(cancellationToken);
    }
}
