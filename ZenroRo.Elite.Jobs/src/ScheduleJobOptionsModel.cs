/*
 * Defines the configuration for the recurring jobs, where each entry pairs an enabled flag with a
 * cron expression.
 */
namespace ZenroRo.Elite.Jobs;

public record ScheduleJob(bool enabled, string cron);

public record ScheduleJobOptions
{
    /// <summary>
    /// Day 31 of month 2 never occurs, so an entry left at this default is enabled but never fires
    /// until configuration supplies a cron.
    /// </summary>
    const string DefaultCron = "0 0 31 2 *";

    public ScheduleJob Weather { get; set; } = new(true, DefaultCron);

    public ScheduleJob Stocks { get; set; } = new(true, DefaultCron);

    public ScheduleJob News { get; set; } = new(true, DefaultCron);

    public ScheduleJob OnlineChecker { get; set; } = new(true, DefaultCron);

    public ScheduleJob UpdateDateTime { get; set; } = new(true, DefaultCron);

    public ScheduleJob RestartHW { get; set; } = new(true, DefaultCron);

    public ScheduleJob RestartSW { get; set; } = new(true, DefaultCron);

    public ScheduleJob ImportDesigns { get; set; } = new(true, DefaultCron);

    public ScheduleJob ScreenShots { get; set; } = new(true, DefaultCron);
}
