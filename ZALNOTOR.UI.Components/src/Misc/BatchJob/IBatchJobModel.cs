/*
 * Defines batch job status values and the mutable state tracked per job: its status, exception,
 * running task, background progress, retry count and start and completion times. Jobs must also
 * support equality through IEquatable.
 */
using ZenroRo.Core.Tools.BackgroundProgress;

namespace ZALNOTOR.UI.Components.Components.Misc.BatchJob
{
    public enum BatchJobStatus
    {
        None,
        Pending,
        Running,
        Completed,
        Error,
        Cancelled,
        // A device already at the target version counts as updated.
        UpdateComplete = Completed,
    }

    public interface IBatchJobModel : IEquatable<IBatchJobModel>
    {
        BatchJobStatus BatchJobStatus { get; set; }
        Exception? Exception { get; set; }
        Task? BatchJobTask { get; set; }
        /// <summary>
        /// UUID is init-only while every other member is settable, so it stays fixed once a job is
        /// created.
        /// </summary>
        string UUID { get; init; }
        BackgroundProgressDTOs? BackgroundProgressDTOs
        {
            get;
            set;
        }
        int RetryCount { get; set; }
        DateTimeOffset? StartedAt { get; set; }
        DateTimeOffset? CompletedAt { get; set; }
    }
}
