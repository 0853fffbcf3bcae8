/*
 * Keeps recent log entries in an in-memory queue capped by the configured SystemLogsToKeep count
 * and tells subscribers when entries arrive or leave. PushLog adds an entry, evicts the oldest
 * ones beyond the cap, and passes both new and evicted entries to a throttler that calls
 * RaiseLogEntriesChanged. A handler subscribed in the constructor forwards each LogEntriesChanged
 * event as SomethingChanged. A semaphore serializes writers, and reads lock the queue instead.
 */
using System.Xml.Serialization;
using ZenroRo.Core.Tools.AsyncEvent;
using ZenroRo.Core.Tools.Throttling;
using ZenroRo.Elite.Concrete.PersistenceServicesV2;
using ZenroRo.Elite.TotalClient.Abstractions.CommonV2;
using ZenroRo.Elite.TotalClient.Abstractions.LoggingV2;
using Microsoft.EntityFrameworkCore.Metadata;

using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;


using log = ZenroRo.Elite.TotalClient.Abstractions.LoggingV2.LogEntryDTOV2;
namespace ZenroRo.Elite.TotalClient.Manager
{
    internal class LoggerServiceV2 : ILogViewerServiceV2, ISimpleRefreshEvent, ILoggerPublisherServiceV2
    {
        /// <summary>
        /// The constructor replaces this with the options value, so 1000 only holds until then.
        /// </summary>
        private readonly Int32 V_LOGLIMIT = 1000;
        private readonly ThrottleV2<log?> throtler = null;
        /// <summary>
        /// The oldest entry sits at the head, so Dequeue evicts the oldest first.
        /// </summary>
        private Queue<log> _logger = new();

        public event AsyncEventHandler? SomethingChanged = null;

        /// <summary>
        /// Serializes PushLog and ClearBeforeAsync; _queueLock additionally guards the queue in
        /// PushLog and the read methods.
        /// </summary>
        private readonly SemaphoreSlim semaphoreSlim = new(1, 1);
        private readonly object _queueLock = new();

        public LoggerServiceV2(IOptions<PersistenceServiceOptions> options)
        {

            this.V_LOGLIMIT = options.Value.SystemLogsToKeep;
            // Entries given to RaiseAsync reach RaiseLogEntriesChanged as arrays, at a throttle
            // rate of 1000 ms.
            throtler = new ThrottleV2<log?>(throttlerate: TimeSpan.FromMilliseconds(1000), OnRunAsync: this.RaiseLogEntriesChanged, FireOnFirst: true);

            // Every LogEntriesChanged notification, including those from ClearBeforeAsync, becomes
            // a SomethingChanged event.
            this.LogEntriesChanged += OnLogEntriesChanged;
        }

        public async Task PushLog(log log, CancellationToken cancellationToken)
        {
            List<log> logEntryDTOs = new();

            await semaphoreSlim.WaitAsync();
            try
            {
                lock (_queueLock)
                {
                    _logger.Enqueue(log);

                    logEntryDTOs.Add(log);
                    // Example: with the cap at 1000 and 1000 entries queued, the push makes 1001,
                    // one oldest entry is dequeued, and two entries are raised: the new one and
                    // the evicted one.
                    while (_logger.Count > V_LOGLIMIT)
                    {
                        var oldlogentrydto = _logger.Dequeue();
                        logEntryDTOs.Add(oldlogentrydto);
                    }
                }
            }
            finally
            {
                semaphoreSlim.Release();
            }

            // Raising happens after the semaphore is released, so slow subscribers do not hold up
            // other writers.
            foreach (var logEntryDTO in logEntryDTOs)
            {
                await throtler.RaiseAsync(logEntryDTO, cancellationToken);
            }
        }
        public event AsyncEventHandler<ILogEntryChanged[]>? LogEntriesChanged;
        public Task<List<LogEntryDTOV2>> GetLogsOrderedByWhenDescendingAsync(Int32 skip, Int32 take, Func<LogEntryDTOV2, Boolean> predicate, CancellationToken cancellationToken)
        {
            // Reads the queue under the queue lock rather than the semaphore; skip and take apply
            // after filtering and newest-first ordering.
            lock (_queueLock)
            {
                return Task.FromResult(_logger.Where(predicate).OrderByDescending(x => x.WhenUTC).Skip(skip).Take(take).ToList());
            }
        }

        public async Task ClearBeforeAsync(DateTime when, CancellationToken cancellationToken)
        {
            await semaphoreSlim.WaitAsync();
            try
            {
                // Removed entries are captured before the queue is rebuilt so subscribers learn
                // which ones went.
                var toberemoved = _logger.Where(x => x.WhenUTC <= when).ToArray();
                _logger = new Queue<LogEntryDTOV2>(_logger.Where(x => x.WhenUTC > when));

                // Unlike PushLog, removals are raised directly, not through the throttler, while
                // the semaphore is still held.
                var localhandler = LogEntriesChanged;
                if (localhandler != null)
                    await localhandler.InvokeAsync(this, toberemoved);


            }
            finally { semaphoreSlim.Release(); }
        }

        public Task<LogEntryDTOV2> GetLogEntryAsync(String LogEntryUUID, CancellationToken cancellationToken)
        {
            LogEntryDTOV2? result;
            lock (_queueLock)
            {
                result = _logger.Where(x => x.LogEntryUUID == LogEntryUUID).FirstOrDefault();
            }

            // A missing UUID throws EntityNotFoundException instead of returning null.
            return Task.FromResult(result ?? throw new EntityNotFoundException<LogEntryDTOV2>("Log Entry with UUID " + LogEntryUUID + " not found"));
        }

        //When a change occurs from the service, we raise the LogEntriesChanged to inform data subscribers for changes
        private Task RaiseLogEntriesChanged(LogEntryDTOV2[] x)
        {
            var localhandler = LogEntriesChanged;
            // If no one is listening, that's okay...
            if (localhandler == null)
                return Task.CompletedTask;

            // Call each of the listeners direct.
            localhandler(this, x);

            return Task.CompletedTask;
        }

        private Task OnLogEntriesChanged(object? sender, ILogEntryChanged[] changes) => SomethingChanged.InvokeAsync(sender, EventArgs.Empty);
    }
}
