using ZenroRo.Core.Tools.AsyncEvent;
using ZenroRo.Core.Tools.Throttling;

namespace ZenroRo.Core.Tools.AsyncEventWithThrottle;

/// <summary>
/// A generic event handler that transforms the collected inputs
/// and raises events asynchronously with throttling.
/// </summary>
/// <typeparam name="T">The type of the input parameter.</typeparam>
/// <typeparam name="U">The type of the event arguments to be passed.</typeparam>
public class AsyncEventHandlerWithThrottle<T, U> : IDisposable
    where T : class
{
    /// <summary>
    /// The throttle instance used to limit the rate of event raising.
    /// </summary>
    private readonly ThrottleV2<T> throttle;

    /// <summary>
    /// Function to transform the input parameter into the event arguments.
    /// </summary>
    private readonly Func<T[], U> tranformation = null!;

    /// <summary>
    /// Marks if the object has been disposed.
    /// </summary>
    private bool disposedValue;

    /// <summary>
    /// Initializes a new instance of the <see cref="AsyncEventHandlerWithThrottle{T, U}"/> class.
    /// </summary>
    /// <param name="throttleTime">The time interval for throttling.</param>
    /// <param name="tranformation">Function to create the event arguments from the input.</param>
    public AsyncEventHandlerWithThrottle(Func<T[], U> tranformation, TimeSpan throttleTime)
    {
        // The callback reads the field rather than the parameter; this is valid only because the
        // throttle cannot fire before the assignment below completes the constructor.
        throttle = new ThrottleV2<T>(throttleTime, async (x) =>
        {
            // Every item collected since the last firing is passed together, so the transformation
            // turns a batch into one set of event arguments.
            var helper = this.tranformation.Invoke(x);
            // Handlers receive the transformed arguments once per batch, not once per raised item.
            await Event.InvokeAsync(this, helper);
        }, FireOnFirst: true);

        // Assigned after the throttle is built; code that fires the throttle earlier in the
        // constructor would see this field still null.
        this.tranformation = tranformation;
    }

    /// <summary>
    /// Raises the throttled event.
    /// </summary>
    /// <param name="item">The input parameter.</param>
    public void Raise(T item) => throttle.RaiseAsync(item);

    /// <summary>
    /// Flushes any pending throttled event immediately.
    /// </summary>
    public Task FlushAsync() => throttle.FlushAsync();

    /// <summary>
    /// Raised when the throttled event is triggered.
    /// </summary>
    public event AsyncEventHandler<U>? Event;

    /// <summary>
    /// Disposes the instance, cleaning up the throttle.
    /// </summary>
    /// <param name="disposing">True if called from Dispose method, false if from finalizer.</param>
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
