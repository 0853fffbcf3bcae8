/*
 * Holds the state of one batch job (its status, running task, failure, progress data, retry count
 * and start and end times), identified by a UUID, with equality based on a chosen subset of those
 * values.
 */
using ZenroRo.Core.Tools.BackgroundProgress;

namespace ZALNOTOR.UI.Components.Components.Misc.BatchJob
{
    public record BatchJobModel : IBatchJobModel
    {
        public BatchJobStatus BatchJobStatus { get; set; }

        public Exception? Exception { get; set; }

        public Task? BatchJobTask { get; set; }

        public string UUID { get; init; } = string.Empty;

        public BackgroundProgressDTOs? BackgroundProgressDTOs { get; set; }

        public int RetryCount { get; set; } = 0;
        public DateTimeOffset? StartedAt { get; set; }
        public DateTimeOffset? CompletedAt { get; set; }

        public virtual bool Equals(IBatchJobModel? other)
        {
            if (other == null)
            {
                return false;
            }

            // Only type, UUID, status, task and exception are compared. Two models that differ
            // only in RetryCount, progress data or timestamps count as equal.
            return GetType() == other.GetType()
                && UUID == other.UUID
                && BatchJobStatus == other.BatchJobStatus
                && BatchJobTask == other.BatchJobTask
                && Exception == other.Exception;
        }

        public override int GetHashCode()
        {
            // Uses the same five values as Equals, so models that Equals treats as equal also hash
            // alike.
            return HashCode.Combine(GetType(), UUID, BatchJobStatus, BatchJobTask, Exception);
        }
    }
}
