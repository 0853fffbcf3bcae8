/*
 * Polls Hangfire's global job storage for statistics on a background loop and raises a change
 * event whenever a snapshot differs from the last one published. StartMonitoring launches the
 * loop, which reads the statistics, compares them, publishes without waiting for handlers, then
 * sleeps for a random interval. Every stats-change notification is also forwarded as a
 * parameterless SomethingChanged event. StopMonitoring and Dispose share one cancellation source,
 * and cancelling it cuts the loop's delay short and so ends the loop.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ZenroRo.Core.Tools.AsyncEvent;
using ZenroRo.Elite.Jobs;
using ZenroRo.Elite.Jobs.Abstractions;
using ZenroRo.Elite.Jobs.NetworkJobs;
using Hangfire;
using Microsoft.Extensions.Logging;

namespace ZenroRo.Elite.Jobs.Service
{
    /// <summary>
    /// Background Job Statistics Service
    /// </summary>
    public class BackgroundJobMonitoringService : IBackgroundJobStatsService, ISimpleRefreshEvent, IBackgroundJobMonitoringService, IDisposable
    {
        /// <summary>
        /// Shared by the loop, StopMonitoring and Dispose; it is readonly, so once cancelled it is
        /// never replaced.
        /// </summary>
        private readonly CancellationTokenSource _cts;

        private readonly Random _random;
        private readonly IServiceProvider serviceProvider;
        private Task? _monitorTask;
        private readonly ILogger<BackgroundJobMonitoringService> logger;

        public BackgroundJobStatsDTO GetBackgroundJobStats()
        {
            return GetBackgroundJobStatsDTO();
        }

        public ZenroRo.Core.Tools.AsyncEvent.AsyncEventHandler<BackgroundJobMonitoringChangedEventArgs>? BackgroundJobStatsChanged { get; set; }

        public event ZenroRo.Core.Tools.AsyncEvent.AsyncEventHandler? SomethingChanged;

        /// <summary>
        /// Monitor service constructor
        /// </summary>
        public BackgroundJobMonitoringService(ILogger<BackgroundJobMonitoringService> logger,IServiceProvider serviceProvider)
        {
            _random = new Random();
            _cts = new CancellationTokenSource();

            this.serviceProvider = serviceProvider;
            this.logger = logger;

            // Subscribers to the plain refresh event hear about each stats change, without the
            // statistics themselves.
            BackgroundJobStatsChanged += (a, b) => SomethingChanged.InvokeAsync(a, EventArgs.Empty);
        }

        private bool _disposed;

        public void Dispose()
        {
            // The container disposes this instance once for each interface it is registered under.
            if (_disposed) return;
            _disposed = true;
            try
            {
                _cts.Cancel();
                // Waits for the loop to finish before the token source is disposed below; the
                // cancelled delay surfaces as the exceptions caught here.
                _monitorTask?.GetAwaiter().GetResult();
            }
            catch (TaskCanceledException) { }
            catch (OperationCanceledException) { }

            _cts.Dispose();
            _monitorTask?.Dispose();
        }

        /// <summary>
        /// Start monitoring the background jobs
        /// </summary>
        public void StartMonitoring()
        {
            // The loop runs on the caller's thread up to its first await, so the first statistics
            // read happens inside this call.
            _monitorTask = MonitorAndPublish();
        }

        private BackgroundJobStatsDTO GetBackgroundJobStatsDTO()
        {
            // Uses Hangfire's process-wide storage, so storage must be configured before this
            // runs.
            var x = JobStorage.Current.GetMonitoringApi().GetStatistics();

            return new BackgroundJobStatsDTO
            {
                Servers = x.Servers,
                Recurring = x.Recurring,
                Enqueued = x.Enqueued,
                Queues = x.Queues,
                Scheduled = x.Scheduled,
                Processing = x.Processing,
                Succeeded = x.Succeeded,
                Failed = x.Failed,
                Deleted = x.Deleted,
                Retries = x.Retries,
                Awaiting = x.Awaiting,
            };
        }

        private async Task MonitorAndPublish()
        {
            // The first pass compares against an empty DTO, so a first snapshot that differs from
            // it is published at once.
            BackgroundJobStatsDTO last = new BackgroundJobStatsDTO();

            while (!_cts.Token.IsCancellationRequested)
            {
                var stats = GetBackgroundJobStatsDTO();

                if (!stats.Equals(last))
                {
                    last = stats;

                    // Not awaited, so slow handlers never hold up polling; the continuation logs
                    // each flattened inner exception so faults are not lost.
                    _ = BackgroundJobStatsChanged.InvokeAsync(this, new BackgroundJobMonitoringChangedEventArgs(stats)).ContinueWith(t =>
                    {
                        if (t.IsFaulted)
                        {
                            foreach (var ex in t.Exception.Flatten().InnerExceptions)
                            {
                                logger.LogError(ex, "Error publishing: " + ex.Message);
                            }
                        }
                    });
                }

                
                // Sleeps 1000 to 4999 ms, because the upper bound of Next is exclusive;
                // cancellation ends the delay with TaskCanceledException, which ends the task.
                await Task.Delay(_random.Next(1000, 5000), _cts.Token);
            }
        }

        /// <summary>
        /// Stop monitoring background jobs
        /// </summary>
        public void StopMonitoring()
        {
            _cts.Cancel();
        }
    }
}
