namespace ZenroRo.Elite.Jobs.Abstractions;

/// <summary>
/// Provides configuration options for background job processing services.
/// </summary>
public sealed class BackgroundJobOptions
{
    /// <summary>
    /// Gets or sets the maximum number of concurrent background job processing threads.
    /// </summary>
    /// <value>
    /// The maximum number of threads allowed to process background jobs concurrently.
    /// The default value is 1.
    /// </value>
    public int MaxConcurrentThreads { get; set; } = 1;
}
