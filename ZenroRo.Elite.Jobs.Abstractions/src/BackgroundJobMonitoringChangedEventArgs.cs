namespace ZenroRo.Elite.Jobs.Abstractions;

/// <summary>
/// Provides data for the event that is triggered when background job monitoring statistics change.
/// </summary>
public class BackgroundJobMonitoringChangedEventArgs
{
    /// <summary>
    /// Initializes a new instance of the <see cref="BackgroundJobMonitoringChangedEventArgs"/> class.
    /// </summary>
    /// <param name="backgroundJobStatsDTO">The background job statistics data transfer object containing the current monitoring information.</param>
    public BackgroundJobMonitoringChangedEventArgs(BackgroundJobStatsDTO backgroundJobStatsDTO)
    {
        // The argument is stored unchanged, with no null check, so handlers may receive null.
        // Because the record's properties are init-only, no handler can change the counts other
        // handlers see; a with-expression produces a separate copy.
        BackgroundJobStatsDTO = backgroundJobStatsDTO;
    }

    /// <summary>
    /// Gets the background job statistics data transfer object associated with this event data.
    /// </summary>
    /// <value>A DTO containing the current background job monitoring statistics.</value>
    public BackgroundJobStatsDTO BackgroundJobStatsDTO { get; }
}
