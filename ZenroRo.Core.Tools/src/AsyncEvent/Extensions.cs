namespace ZenroRo.Core.Tools.AsyncEvent;

/// <summary>
/// Provides extension methods for working with event handlers.
/// </summary>
public static class Extensions
{
    /// <summary>
    /// Converts a synchronous event handler to an asynchronous event handler.
    /// </summary>
    /// <param name="eventHandler">The synchronous event handler to convert.</param>
    /// <returns>An asynchronous event handler that wraps the synchronous handler.</returns>
    public static AsyncEventHandler Async(EventHandler eventHandler)
    {
        return new AsyncEventHandler((sender, eventArgs) =>
        {
            // The synchronous handler runs inline before the completed task is returned, so its
            // exceptions are thrown directly to the caller of the wrapper rather than through the
            // task.
            eventHandler(sender, eventArgs);
            return Task.CompletedTask;
        });
    }

    /// <summary>
    /// Converts a synchronous event handler with custom event arguments to an asynchronous event handler.
    /// </summary>
    /// <typeparam name="TEventArgs">The type of the event arguments.</typeparam>
    /// <param name="eventHandler">The synchronous event handler to convert.</param>
    /// <returns>An asynchronous event handler that wraps the synchronous handler.</returns>
    public static AsyncEventHandler<TEventArgs> Async<TEventArgs>(EventHandler<TEventArgs> eventHandler)
    {
        return new AsyncEventHandler<TEventArgs>((sender, eventArgs) =>
        {
            eventHandler(sender, eventArgs);
            return Task.CompletedTask;
        });
    }

    /// <summary>
    /// Asynchronously invokes all handlers in an async event delegate chain.
    /// </summary>
    /// <param name="eventHandler">The event delegate containing the handlers to invoke.</param>
    /// <param name="sender">The source of the event.</param>
    /// <param name="eventArgs">Event data associated with the event.</param>
    /// <returns>A task that represents the asynchronous operation of invoking all handlers.</returns>
    public static Task InvokeAsync(this AsyncEventHandler? eventHandler, object? sender, EventArgs eventArgs)
    {
        // A null delegate means no subscribers and completes immediately instead of throwing.
        return eventHandler == null
            ? Task.CompletedTask
            : Task.WhenAll(
                eventHandler
                    .GetInvocationList()
                    .Cast<AsyncEventHandler>()
                    .Select(it => it(sender, eventArgs))
            );
    }

    /// <summary>
    /// Asynchronously invokes all handlers in an async event delegate chain with custom event arguments.
    /// </summary>
    /// <typeparam name="TEventArgs">The type of the event arguments.</typeparam>
    /// <param name="eventHandler">The event delegate containing the handlers to invoke.</param>
    /// <param name="sender">The source of the event.</param>
    /// <param name="eventArgs">Event data associated with the event.</param>
    /// <returns>A task that represents the asynchronous operation of invoking all handlers.</returns>
    public static Task InvokeAsync<TEventArgs>(this AsyncEventHandler<TEventArgs>? eventHandler, object? sender, TEventArgs eventArgs)
    {
        // Same fan-out as the non-generic overload: all handlers start together and the task
        // completes once all have finished.
        return eventHandler == null
            ? Task.CompletedTask
            : Task.WhenAll(
                eventHandler
                    .GetInvocationList()
                    .Cast<AsyncEventHandler<TEventArgs>>()
                    .Select(it => it(sender, eventArgs))
            );
    }
}
