/*
 * Keeps a list of background task progress entries keyed by TaskUUID, guarded by a one-slot
 * semaphore. UpsertTask replaces or appends entries, builds a fresh BackgroundProgressDTO snapshot
 * from the list, then passes that snapshot to the callback given at construction. GetTaskByUUID
 * looks up one entry.
 */
namespace ZenroRo.Core.Tools.BackgroundProgress
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    public class BackgoundProgressHelper
    {
        private readonly Func<BackgroundProgressDTO, Task> backgroundprogressaction;

        private Task NOP(BackgroundProgressDTO x)
        {
            return Task.CompletedTask;
        }

        public BackgoundProgressHelper(Func<BackgroundProgressDTO, Task> backgroundprogressaction)
        {
            // A null callback becomes NOP, which returns a completed task.
            this.backgroundprogressaction = backgroundprogressaction ?? NOP;
        }
        /// <summary>
        /// An initial count of 1 makes this a mutual-exclusion lock, shared by both public methods.
        /// </summary>
        private readonly SemaphoreSlim semaphoreSlim = new SemaphoreSlim(1);
        private BackgroundProgressDTO backgroundProgressDTO = new BackgroundProgressDTO();
        private readonly List<BackgroundTaskProgressDTO> currenttasks = [];

        public BackgroundTaskProgressDTO GetTaskByUUID(string uuid)
        {
            // Throws InvalidOperationException when no entry has this uuid; reads while holding
            // the semaphore.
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

        public void UpsertTask(BackgroundTaskProgressDTO[] items)
        {
            try
            {
                semaphoreSlim.Wait();


                foreach (BackgroundTaskProgressDTO item in items)
                {
                    // An entry with a matching TaskUUID is overwritten in place and keeps its
                    // position. If items holds the same uuid twice, the later one wins.
                    int index = currenttasks.FindIndex(x => x.TaskUUID == item.TaskUUID);
                    if (index != -1)
                    {
                        currenttasks[index] = item;
                    }
                    else
                    {
                        currenttasks.Add(item);
                    }
                }
                // ToArray copies the list and with makes a new record, so a DTO already handed out
                // does not change on later upserts.
                backgroundProgressDTO = backgroundProgressDTO with { BackgroundProgresses = currenttasks.ToArray() };
            }
            finally
            {
                semaphoreSlim.Release();
            }
            // Runs after the semaphore is released. The returned Task is not awaited, so
            // UpsertTask returns without waiting for the callback.
            backgroundprogressaction?.Invoke(backgroundProgressDTO);
        }
    }
}
