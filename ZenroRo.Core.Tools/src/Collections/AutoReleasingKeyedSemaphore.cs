/*
 * Wraps another IKeyedSemaphore so that each handle it returns also releases itself once a set
 * timeout passes without the caller disposing it. Lock and LockAsync pass acquisition to the inner
 * semaphore and then wrap the inner handle in an AutoReleaseHandle. If building that wrapper
 * throws, the inner handle is disposed before rethrowing, so the key is not left held. Each
 * wrapper arms a one-shot timer, and the first of the timer callback or Dispose to run releases
 * the inner handle; the other call then does nothing.
 */
using System;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.Threading;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace ZenroRo.Core.Tools.Collections;

public class AutoReleasingKeyedSemaphore : IKeyedSemaphore
{
    private readonly IKeyedSemaphore _inner;
    /// <summary>
    /// A zero or negative value creates no timer, so handles are then released only through
    /// Dispose.
    /// </summary>
    private readonly TimeSpan _autoReleaseTimeout;
    private readonly ILogger _logger;

    public AutoReleasingKeyedSemaphore(IKeyedSemaphore inner, TimeSpan autoReleaseTimeout, ILogger<AutoReleasingKeyedSemaphore> logger)
    {
        _inner = inner ?? throw new ArgumentNullException(nameof(inner));
        _autoReleaseTimeout = autoReleaseTimeout;
        // May be null; each handle falls back to NullLogger.
        _logger = logger;
    }

    public IDisposable Lock(string key, TimeSpan timeout, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
    {
        var innerHandle = _inner.Lock(key, timeout, memberName, sourceFilePath, sourceLineNumber);
        try
        {
            return new AutoReleaseHandle(innerHandle, _autoReleaseTimeout, key, _logger);
        }
        catch
        {
            // If handle creation fails, ensure inner handle is released
            innerHandle.Dispose();
            throw;
        }
    }

    public Task<IDisposable> LockAsync(string key, TimeSpan timeout, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
    {
        // An empty trace string lets both async overloads share one acquisition path.
        return LockAsync(key, string.Empty, timeout, memberName, sourceFilePath, sourceLineNumber);
    }

    public async Task<IDisposable> LockAsync(string key, string traceinfo, TimeSpan timeout, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
    {
        var innerHandle = await _inner.LockAsync(key, traceinfo, timeout, memberName, sourceFilePath, sourceLineNumber).ConfigureAwait(false);
        try
        {
            return new AutoReleaseHandle(innerHandle, _autoReleaseTimeout, key, _logger);
        }
        catch
        {
            innerHandle.Dispose();
            throw;
        }
    }

    private sealed class AutoReleaseHandle : IDisposable
    {
        private readonly IDisposable _inner;
        private readonly Timer _timer;
        private readonly ILogger _logger;
        private readonly string _key;
        /// <summary>
        /// Interlocked.Exchange sets this to 1 and returns the previous value, so only the first
        /// caller sees 0 and disposes the inner handle.
        /// </summary>
        private int _released; // 0 = not released, 1 = released

        public AutoReleaseHandle(IDisposable inner, TimeSpan autoReleaseTimeout, string key, ILogger logger)
        {
            _inner = inner ?? throw new ArgumentNullException(nameof(inner));
            _logger = logger ?? NullLogger.Instance;
            _key = key;

            if (autoReleaseTimeout > TimeSpan.Zero)
            {
                try
                {
                    // This constructor leaves the timer stopped, so _timer is assigned before
                    // Change can start it and before the callback can dispose it; the infinite
                    // period makes it fire once.
                    _timer = new Timer(TimerCallback);
                    _timer.Change(autoReleaseTimeout, Timeout.InfiniteTimeSpan);
                }
                catch (Exception ex)
                {
                    // The handle is still returned after this error and is then released only
                    // through Dispose.
                    _logger.LogError(ex, "Failed to start auto-release timer for key '{Key}'", key);
                }
            }
        }

        /// <summary>
        /// Errors are logged rather than thrown here because this runs on a timer thread with no
        /// caller to receive them.
        /// </summary>
        private void TimerCallback(object? state)
        {
            if (Interlocked.Exchange(ref _released, 1) == 0)
            {
                try
                {
                    _logger.LogWarning("Auto-releasing lock for key '{Key}' after configured timeout", _key);
                    _inner.Dispose();
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Error while auto-releasing lock for key '{Key}'", _key);
                }
                finally
                {
                    _timer?.Dispose();
                }
            }
        }

        public void Dispose()
        {
            // If the timer has already auto-released the lock, this finds 1 and does nothing, so
            // the inner handle is never disposed twice.
            if (Interlocked.Exchange(ref _released, 1) == 0)
            {
                try
                {
                    _inner.Dispose();
                }
                finally
                {
                    // _timer is null when the timeout was not positive.
                    _timer?.Dispose();
                }
            }
        }
    }
}
