namespace ZenroRo.Core.Tools.BackgroundProgress;

/// <summary>
/// Represents progress information for a background task.
/// </summary>
/// <remarks>
/// All properties are initialization-only to ensure immutability after creation.
/// This record is typically used in the context of a BackgroundProgressHelper.
/// </remarks>
public record BackgroundTaskProgressDTO
{
    /// <summary>
    /// Gets the unique identifier for the task.
    /// </summary>
    public string TaskUUID { get; init; }

    /// <summary>
    /// Gets the name of the task.
    /// </summary>
    public string TaskName { get; init; }

    /// <summary>
    /// Gets the progress value (0-100).
    /// </summary>
    public int? Progress { get; init; }

    /// <summary>
    /// Gets the completion status of the task.
    /// </summary>
    /// <value>
    /// - <see langword="true"/> if the task is completed<br/>
    /// - <see langword="null"/> if completion status is not available<br/>
    /// - <see langword="false"/> if the task is ongoing
    /// </value>
    public bool? IsCompleted { get; init; }

    /// <summary>
    /// Gets the custom progress message.
    /// </summary>
    public string Message { get; init; }

    /// <summary>
    /// Gets the exception information if the task failed.
    /// </summary>
    public Exception? Exception { get; init; }

    /// <summary>
    /// Gets the duration of the task.
    /// </summary>
    public TimeSpan Duration { get; init; }

    /// <summary>
    /// Gets the timestamp when the task was started.
    /// </summary>
    public DateTimeOffset StartedAt { get; init; }


    /// <summary>
    /// Initializes a new instance of the <see cref="BackgroundTaskProgressDTO"/> class.
    /// </summary>
    /// <remarks>
    /// Initializes the task with a new UUID, the current UTC time as start time, and zero duration.
    /// </remarks>
    public BackgroundTaskProgressDTO()
    {
        // Each parameterless construction draws a fresh id, so a copy made with "with" keeps the
        // id while a new instance never matches an earlier task in UpsertTask.
        TaskUUID = Guid.NewGuid().ToString();
        // Duration starts at zero and is never advanced here; callers must supply it in a new
        // instance to report elapsed time.
        Duration = TimeSpan.Zero;
        // StartedAt is set at construction time, not when the task actually begins work; an object
        // initializer can override it because the setter is init-only.
        StartedAt = DateTimeOffset.UtcNow;
    }
}
