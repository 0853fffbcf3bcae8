namespace ZenroRo.Core.Tools.BackgroundProgress;

/// <summary>
/// Data transfer object containing information about background task progress.
/// </summary>
/// <remarks>
/// All properties are initialization-only to ensure immutability after creation.
/// This record is typically used in the context of a BackgroundProgressHelper.
/// </remarks>
public record BackgroundProgressDTOs()
{
    /// <summary>
    /// Gets the array of background task progress information.
    /// </summary>
    public BackgroundTaskProgressDTO[] BackgroundProgresses { get; init; } = [];

    /// <summary>
    /// Gets the total number of steps in all background tasks.
    /// </summary>
    /// <remarks>
    /// This can be used to calculate the overall progress, such as (x / TotalSteps) * 100%
    /// </remarks>
    public int? TotalSteps { get; init; } = null;
}
