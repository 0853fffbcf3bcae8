namespace ZenroRo.Elite.TotalClient.Abstractions.Jobs;

/// <summary>
/// Recurring is the first member, so it is the default value 0.
/// </summary>
public enum JobStatuses
{
    Recurring,
    Enqueued,
    Scheduled,
    Failed,
    Deleted,
    Processing,
    Awaiting,
    Succeeded,
    // Jobs the server creates on its schedule, shown with the recurring jobs.
    ServerGenerated = Recurring
}
