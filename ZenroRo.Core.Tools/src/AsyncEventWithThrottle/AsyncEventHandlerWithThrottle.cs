using ZenroRo.Core.Tools.AsyncEvent;
using ZenroRo.Core.Tools.AsyncEventWithThrottle;
using ZenroRo.Core.Tools.Throttling;

namespace ZenroRo.Core.Tools.AsyncEventWithThrottle;

/// <summary>
/// Provides an asynchronous event handler with throttling capabilities to control the rate of event invocations.
/// </summary>
public class AsyncEventHandlerWithThrottle : IDisposable
{
    /// <summary>
    /// Event raised when the throttled event is triggered.
    /// </summary>
    public event AsyncEventHandler? Event;

    private readonly ThrottleV2 throttle;

    /// <summary>
    /// Initializes a new instance of the <see cref="AsyncEventHandlerWithThrottle"/> class.
    /// </summary>
    /// <param name="throttleTime">The time interval used for throttling event invocations.</param>
    public AsyncEventHandlerWithThrottle(TimeSpan throttleTime)
    {
        // Event is read only when the throttle fires, so subscribers added after a Raise still
        // receive that pending notification.
        throttle = new ThrottleV2(throttleTime, async () =>
        {
            // A new EventArgs is created per firing because this event carries no payload.
            await Event.InvokeAsync(this, new EventArgs());
        }, true);
    }

    /// <summary>
    /// Raises the throttled event, applying the configured throttling mechanism to control its frequency.
    /// </summary>
    public void Raise() => throttle.RaiseAsync();

    /// <summary>
    /// Raises the throttled event and immediately executes all pending event handlers.
    /// </summary>
    public Task FlushAsync() => throttle.FlushAsync();

    private bool disposedValue;

    /// <inheritdoc />
    protected virtual void Dispose(bool disposing)
    {
        if (!disposedValue)
        {
            if (disposing)
                throttle?.Dispose();

            disposedValue = true;
        }
    }

    /// <inheritdoc />
    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }

}
