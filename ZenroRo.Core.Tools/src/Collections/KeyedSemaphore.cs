using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using Microsoft.Extensions.Logging;

namespace ZenroRo.Core.Tools.Collections;

/// <summary>
/// Hands out one lock per string key; each key maps to a semaphore of count one, so callers with
/// equal keys run one at a time.
/// </summary>
public class KeyedSemaphore(ILogger<KeyedSemaphore> logger) : IDisposable, IKeyedSemaphore
{
    private readonly ILogger logger = logger;
    /// <summary>
    /// Entries are never removed on release, so one semaphore per distinct key stays here until
    /// Dispose.
    /// </summary>
    private readonly ConcurrentDictionary<string, SemaphoreSlimWithCounter> _semaphores = [];

    /// <summary>
    /// Acquires a lock on a key using a semaphore.
    /// </summary>
    /// <param name="key">The key to lock.</param>
    /// <param name="timeout">The timeout to wait for the lock.</param>
    /// <param name="memberName"> The name of the member the attribute is placed on. Implicitly set by the compiler.</param>
    /// <param name="sourceFilePath"> The path to the file containing the member that the attribute is placed on. Implicitly set by the compiler.</param>
    /// <param name="sourceLineNumber">The line number within the source.</param>
    /// <returns>An IDisposable object that represents the lock.</returns>
    public IDisposable Lock(string key, TimeSpan timeout, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
    {
        var semaphore = _semaphores.GetOrAdd(key, _ => new SemaphoreSlimWithCounter());
        // The count includes the holder and any waiters, so a value of 1 means the lock is held
        // with no one else waiting.
        if (semaphore.GetWaitCount() > 0) logger.LogDebug($"Semaphore {key} is already locked by {semaphore.GetWaitCount()} threads.");

        bool wait = false;
        try
        {
            // An exception here comes from the semaphore itself, not from the timeout, and is
            // wrapped with the key for context.
            wait = semaphore.Wait(timeout);
        }
        catch (Exception ex)
        {
            throw new Exception($"Failed to acquire lock for key '{key}' within {timeout}.", ex);
        }
        if (wait)
        {
            // The trace string records the caller so that grant and release log lines can be
            // matched up.
            var releaser = new SemaphoreLock(this, key, $"{memberName} {sourceFilePath} {sourceLineNumber}", logger);
            return releaser;
        }
        else
        {
            // A timeout is reported as TimeoutException so callers can tell it apart from the
            // wrapped failures above.
            throw new TimeoutException($"Failed to acquire lock for key '{key}' within {timeout}.");
        }
    }

    /// <summary>
    /// Acquires a lock on a key using a semaphore.
    /// </summary>
    /// <param name="key">The key to lock.</param>
    /// <param name="timeout">The timeout to wait for the lock.</param>
    /// <param name="memberName"> The name of the member the attribute is placed on. Implicitly set by the compiler.</param>
    /// <param name="sourceFilePath"> The path to the file containing the member that the attribute is placed on. Implicitly set by the compiler.</param>
    /// <param name="sourceLineNumber">The line number within the source.</param>
    /// <returns>An IDisposable object that represents the lock.</returns>
    public async Task<IDisposable> LockAsync(string key, TimeSpan timeout, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
    {
        return await LockAsync(key, string.Empty, timeout, memberName, sourceFilePath, sourceLineNumber);
    }


    private void Release(string key)
    {
        // A key missing here means Dispose already removed it, and the release is then skipped.
        if (_semaphores.TryGetValue(key, out var semaphore))
        {
            semaphore.Release();
        }

    }

    public void Dispose()
    {
        // Repeats until the map is empty, so keys added while disposing are removed as well.
        while (!_semaphores.IsEmpty)
        {
            foreach (var kvp in _semaphores.Keys)
            {
                if (_semaphores.TryRemove(kvp, out var semaphore))
                {
                    semaphore.Dispose();
                }
            }
        }
    }

    /// <summary>
    /// Acquires a lock on a key using a semaphore.
    /// </summary>
    /// <param name="key">The key to lock.</param>
    /// <param name="timeout">The timeout to wait for the lock.</param>
    /// <param name="memberName"> The name of the member the attribute is placed on. Implicitly set by the compiler.</param>
    /// <param name="sourceFilePath"> The path to the file containing the member that the attribute is placed on. Implicitly set by the compiler.</param>
    /// <param name="sourceLineNumber">The line number within the source.</param>
    /// <returns>An IDisposable object that represents the lock.</returns>
    public async Task<IDisposable> LockAsync(string key, string traceinfo, TimeSpan timeout, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
    {
        var semaphore = _semaphores.GetOrAdd(key, _ => new SemaphoreSlimWithCounter());
        if (semaphore.GetWaitCount() > 0) logger.LogDebug($"Semaphore {key} is already locked by {semaphore.GetWaitCount()} threads.");

        bool wait = false;
        try
        {
            // The counter is raised before waiting, so waiters count toward GetWaitCount.
            wait = await semaphore.WaitAsync(timeout);
        }
        catch (Exception ex)
        {
            throw new Exception($"Failed to acquire lock for key '{key}' within {timeout}. {memberName} {sourceFilePath} {sourceLineNumber}", ex);
        }
        if (wait)
        {
            var releaser = new SemaphoreLock(this, key, $"{traceinfo} {memberName} {sourceFilePath} {sourceLineNumber}", logger);

            return releaser;
        }
        else
        {
            throw new TimeoutException($"Failed to acquire lock for key '{key}' within {timeout}. {memberName} {sourceFilePath} {sourceLineNumber}");
        }
    }

    private class SemaphoreLock : IDisposable
    {
        private readonly KeyedSemaphore     _keyedSemaphore;
        private readonly string             _key;
        private readonly string             trace;
        private readonly ILogger            logger;
        /// <summary>
        /// Locks held for longer than three minutes are logged at Warning level on release instead
        /// of Information.
        /// </summary>
        private readonly TimeSpan           WARN_TIMESPAN         = TimeSpan.FromMinutes(3);
        readonly         DateTime           _created              = DateTime.UtcNow;
        private          int                _disposed;

        public SemaphoreLock(KeyedSemaphore keyedSemaphore, string key, string trace, ILogger logger)
        {
            _keyedSemaphore = keyedSemaphore;
            _key = key;
            this.trace = trace;
            this.logger = logger;
            logger.Log(LogLevel.Information, "Granted lock for key '" + _key + "' \t Trace: " + trace);
        }

        public void Dispose()
        {
            if (Interlocked.Exchange(ref _disposed, 1) != 0) return;
            var he = DateTime.UtcNow - _created;
            LogLevel level = he> WARN_TIMESPAN ? LogLevel.Warning : LogLevel.Information;
            logger.Log(level, $"Held:{he} \t Releasing lock for key '{_key}' \t Trace: {trace}");
            // Only the first Dispose reaches this point, so the semaphore is released once.
            _keyedSemaphore.Release(_key);
        }
    }
}

/// <summary>
/// SemaphoreSlim with a single slot, plus a count of callers that are waiting or holding it.
/// </summary>
public class SemaphoreSlimWithCounter : IDisposable
{
    private SemaphoreSlim Semaphore { get; } = new(1, 1);
    private int _count;

    public int GetWaitCount()
    {
        return _count;
    }

    public bool Wait(TimeSpan timeout)
    {
        // The counter goes up before the wait and comes back down only on timeout, so a successful
        // holder stays counted until Release.
        Interlocked.Add(ref _count, 1);
        var wait = Semaphore.Wait(timeout);
        if (!wait)
        {
            Interlocked.Add(ref _count, -1);
        }
        return wait;
    }

    public async Task<bool> WaitAsync(TimeSpan timeout)
    {
        Interlocked.Add(ref _count, 1);
        var wait = await Semaphore.WaitAsync(timeout);
        if (!wait)
        {
            Interlocked.Add(ref _count, -1);
        }
        return wait;
    }

    public void Release()
    {
        // Release comes before the decrement, so another caller can acquire while the count still
        // includes the previous holder.
        Semaphore.Release();
        Interlocked.Add(ref _count, -1);
    }


    public void Dispose()
    {
        Semaphore.Dispose();
    }
}
