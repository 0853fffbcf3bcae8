namespace ZenroRo.Core.Tools.Throttling;

/// <summary>
/// Interface of <see cref="ThrottleV2{T}"/>
/// </summary>
/// <typeparam name="T"></typeparam>
public interface IThrottleV2<T> where T : class
{
    /// <summary>
    /// Queues an item for asynchronous processing.
    /// </summary>
    /// <param name="message">The item to be queued.</param>
    Task RaiseAsync(T message, CancellationToken token = default);

    /// <summary>
    /// Flush all pending throttled items
    /// </summary>
    /// <returns></returns>
    Task FlushAsync(CancellationToken cancellationToken);

    /// <summary>
    /// Flush all pending throttled items, cancelling any scheduled processing and invoking the action immediately
    /// </summary>
    Task FlushAsync();

}
