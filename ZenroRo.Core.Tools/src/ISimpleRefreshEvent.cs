using ZenroRo.Core.Tools.AsyncEvent;
using ZenroRo.Core.Tools.AsyncEventWithThrottle;
using ZenroRo.Core.Tools.Throttling;

/// <summary>
/// Interface for simple event-based refresh notifications.
/// </summary>
public interface ISimpleRefreshEvent
{
    /// <summary>
    /// Event triggered when something in the application changes, which might require refreshing UI components.
    /// </summary>
    event AsyncEventHandler SomethingChanged;
}
