namespace ZenroRo.Elite.Jobs.Abstractions;

/// <summary>
/// Represents statistics and metrics for background jobs, including the count of jobs in various states.
/// This immutable record supports with-expressions for creating modified copies.
/// </summary>
public record BackgroundJobStatsDTO
{
    /// <summary>
    /// Gets the number of servers associated with the background job statistics.
    /// </summary>
    /// <value>The total number of servers; defaults to 0.</value>
    public long Servers { get; init; } = 0;

    /// <summary>
    /// Gets the number of recurring background jobs in the system.
    /// </summary>
    /// <value>The total number of recurring jobs; defaults to 0.</value>
    public long Recurring { get; init; } = 0;

    /// <summary>
    /// Gets the number of background jobs in the enqueued state.
    /// </summary>
    /// <value>The total number of enqueued jobs; defaults to 0.</value>
    public long Enqueued { get; init; } = 0;

    /// <summary>
    /// Gets the number of queues.
    /// </summary>
    /// <value>The total number of queues; defaults to 0.</value>
    public long Queues { get; init; } = 0;

    /// <summary>
    /// Gets the number of background jobs that are scheduled to be processed at a future time.
    /// </summary>
    /// <value>The total number of scheduled jobs; defaults to 0.</value>
    public long Scheduled { get; init; } = 0;

    /// <summary>
    /// Gets the number of background jobs currently being processed.
    /// </summary>
    /// <value>The total number of jobs in the processing state; defaults to 0.</value>
    public long Processing { get; init; } = 0;

    /// <summary>
    /// Gets the number of background jobs that have completed successfully.
    /// </summary>
    /// <value>The total number of succeeded jobs; defaults to 0.</value>
    public long Succeeded { get; init; } = 0;

    /// <summary>
    /// Gets the number of background jobs that have failed.
    /// </summary>
    /// <value>The total number of failed jobs; defaults to 0.</value>
    public long Failed { get; init; } = 0;

    /// <summary>
    /// Gets the number of background jobs that have been deleted from the system.
    /// </summary>
    /// <value>The total number of deleted jobs; defaults to 0.</value>
    public long Deleted { get; init; } = 0;

    /// <summary>
    /// Gets the number of retries associated with background job processing, if applicable.
    /// </summary>
    /// <value>The total number of retries, or <c>null</c> if retries are not applicable.</value>
    public long? Retries { get; init; }

    /// <summary>
    /// Gets the number of background jobs that are awaiting processing, if applicable.
    /// </summary>
    /// <value>The total number of awaiting jobs, or <c>null</c> if awaiting is not applicable.</value>
    public long? Awaiting { get; init; }
}
