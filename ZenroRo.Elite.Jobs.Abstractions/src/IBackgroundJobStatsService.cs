using ZenroRo.Core.Tools.AsyncEvent;

namespace ZenroRo.Elite.Jobs.Abstractions;

/// <summary>
/// Defines the service contract for retrieving and monitoring background job statistics.
/// Extends <see cref="ISimpleRefreshEvent"/> to support asynchronous refresh notifications
/// when background job statistics are updated. Provides methods to access current job metrics
/// and subscribe to statistics change events.
/// </summary>
public interface IBackgroundJobStatsService : ISimpleRefreshEvent
{
    /// <summary>
    /// Retrieves the current background job statistics.
    /// </summary>
    /// <returns>
    /// A <see cref="BackgroundJobStatsDTO"/> containing current metrics about background job execution,
    /// including counts for servers, recurring jobs, and job queue states.
    /// </returns>
    BackgroundJobStatsDTO GetBackgroundJobStats();

    /// <summary>
    /// Gets or sets the event handler invoked when background job statistics change.
    /// </summary>
    AsyncEventHandler<BackgroundJobMonitoringChangedEventArgs> BackgroundJobStatsChanged { get; set; }
}
