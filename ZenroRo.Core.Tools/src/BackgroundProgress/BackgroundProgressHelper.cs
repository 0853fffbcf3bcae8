namespace ZenroRo.Core.Tools.BackgroundProgress;

/// <summary>
/// Manages background task progress reporting with thread-safe operations.
/// </summary>
/// <param name="backgroundprogressaction">Optional action to invoke when progress information changes. Defaults to a no-operation action if not provided.</param>
/// <remarks>
/// This class provides a thread-safe way to track and report progress of multiple background tasks.
/// It uses a semaphore to ensure thread-safe updates to the progress information and can optionally
/// invoke a callback action when progress information changes.
/// </remarks>
public class BackgroundProgressHelper(Func<BackgroundProgressDTOs, Task>? backgroundprogressaction)
{
    /// <summary>
    /// A null callback is replaced by a no-op, so later invocations never need a null check even
    /// though they still use one.
    /// </summary>
    private readonly Func<BackgroundProgressDTOs, Task> backgroundprogressaction = backgroundprogressaction ?? NOP;

    private static Task NOP(BackgroundProgressDTOs x) => Task.CompletedTask;

    /// <summary>
    /// Initial count of one makes this a mutual-exclusion lock shared by the async and the blocking
    /// update paths.
    /// </summary>
    private readonly SemaphoreSlim semaphoreSlim = new(1);
    private BackgroundProgressDTOs BackgroundProgressDTOs = new();

    private int reservedSteps = 0;

    /// <summary>
    /// Reserves additional steps for background task progress tracking.
    /// </summary>
    /// <param name="count">The number of steps to reserve. Must be a positive number.</param>
    /// <returns>A <see cref="Task"/> that represents the asynchronous operation.</returns>
    /// <remarks>
    /// This method is thread-safe. It increments the total number of reserved steps for background progress tracking.
    /// If the count is zero or negative, the method returns immediately without modifying the current state.
    /// </remarks>
    public async Task ReserveStepsAsync(int count)
    {
        // Zero or negative counts are ignored, so reservedSteps can only grow through this method.
        if (count <= 0) return;

        BackgroundProgressDTOs temp;
        try
        {
            await semaphoreSlim.WaitAsync().ConfigureAwait(false);
            reservedSteps += count;
            // The record is replaced rather than mutated, so a snapshot already handed to the
            // callback never changes under the listener.
            BackgroundProgressDTOs = BackgroundProgressDTOs with { TotalSteps = reservedSteps };
            // The snapshot is captured inside the lock so the callback sees exactly this update
            // even if another thread replaces the field before it runs.
            temp = BackgroundProgressDTOs;
        }
        finally
        {
            semaphoreSlim.Release();
        }

        // The callback runs after the lock is released and its task is not awaited, so a slow or
        // failing listener neither blocks other updates nor surfaces its exception here.
        backgroundprogressaction?.Invoke(temp);
    }

    private readonly List<BackgroundTaskProgressDTO> currenttasks = [];

    /// <summary>
    /// Retrieves a background task by its unique identifier.
    /// </summary>
    /// <param name="uuid">The unique identifier of the background task to retrieve.</param>
    /// <returns>The <see cref="BackgroundTaskProgressDTO"/> object corresponding to the specified UUID.</returns>
    public BackgroundTaskProgressDTO GetTaskByUUID(string uuid)
    {
        // Reads the list under the semaphore; First throws when no task has this id.
        semaphoreSlim.Wait();
        try
        {
            return currenttasks.First(x => x.TaskUUID == uuid);
        }
        finally
        {
            semaphoreSlim.Release();
        }
    }

    /// <summary>
    /// Inserts or updates background task progress information.
    /// </summary>
    /// <param name="items">An array of background task progress information to insert or update.</param>
    /// <remarks>
    /// This method maintains a thread-safe list of background tasks and their progress.
    /// If a task with the same UUID already exists, it will be updated. Otherwise, a new task will be added.
    /// The total steps are also updated to ensure the overall progress calculation is accurate.
    /// </remarks>
    public void UpsertTask(BackgroundTaskProgressDTO[] items)
    {
        try
        {
            // Blocking wait, so calling this from a thread that already holds the semaphore
            // deadlocks because the semaphore is not reentrant.
            semaphoreSlim.Wait();
            foreach (var item in items)
            {
                // Matching is by id only; a duplicate id within the same array leaves the last
                // occurrence in place.
                var idx = currenttasks.FindIndex(x => x.TaskUUID == item.TaskUUID);
                if (idx == -1)
                    currenttasks.Add(item);
                else
                    currenttasks[idx] = item;
            }

            // Total steps never fall below the number of known tasks, e.g. 3 reserved and 5 tasks
            // upserted reports 5.
            if (currenttasks.Count > reservedSteps)
                reservedSteps = currenttasks.Count;

            this.BackgroundProgressDTOs = BackgroundProgressDTOs with
            {
                BackgroundProgresses = currenttasks.ToArray(),
                TotalSteps = reservedSteps,
            };
        }
        finally
        { semaphoreSlim.Release(); }

        // The field is read again after release, so another thread's newer snapshot may be
        // reported instead of this call's own.
        backgroundprogressaction?.Invoke(BackgroundProgressDTOs);
    }

    public void UpsertTask(BackgroundTaskProgressDTO item) => UpsertTask([item]);

    /// <summary>
    /// Takes in the tasks of a nested operation's progress, so they show as steps of this one.
    /// </summary>
    public Task ProgressIncrement(BackgroundProgressDTOs progress)
    {
        UpsertTask(progress.BackgroundProgresses);
        return Task.CompletedTask;
    }
}
