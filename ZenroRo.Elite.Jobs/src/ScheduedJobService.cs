/*
 * Keeps Hangfire's recurring jobs in line with the ScheduleJobOptions configuration. StartAsync
 * subscribes to option changes and then applies the current options once. Each apply walks the
 * nine job entries: it adds or updates a recurring job with its cron when the entry is enabled,
 * and removes it by id when it is not. The last applied options are kept, so an apply with equal
 * settings does nothing.
 */
using Hangfire;

using Microsoft.Extensions.Options;

namespace ZenroRo.Elite.Jobs;

public class ScheduedJobService
{
    private readonly IOptionsMonitor<ScheduleJobOptions> optionsmonitor;

    /// <summary>
    /// Subscribing before the initial apply means a change raised while the current value is being
    /// applied still reaches UpsertRecurringJobs.
    /// </summary>
    public Task StartAsync()
    {
        optionsmonitor.OnChange(UpsertRecurringJobs);
        UpsertRecurringJobs(optionsmonitor.CurrentValue);
        return Task.CompletedTask;
    }

    public ScheduedJobService(IOptionsMonitor<ScheduleJobOptions> optionsmonitor)
    {
        this.optionsmonitor = optionsmonitor;
    }

    /// <summary>
    /// Holds the last options applied; it is null until the first call, so the first apply always
    /// runs.
    /// </summary>
    private ScheduleJobOptions? runningScheduleJobOptions;

    private void UpsertRecurringJobs(ScheduleJobOptions sjoboptions)
    {
        // ScheduleJobOptions and ScheduleJob are records, so == compares values, and a reload with
        // identical enabled flags and cron strings is skipped.
        if (runningScheduleJobOptions == sjoboptions)
        {
            return;
        }
        runningScheduleJobOptions = sjoboptions;

        // The null! argument is a placeholder; Hangfire substitutes its own token for a
        // CancellationToken parameter when the job runs. A disabled job is removed here, so a
        // schedule registered earlier stops running.
        if (sjoboptions.Weather.enabled) { RecurringJob.AddOrUpdate<Weather>("weather", x => x.Job(null!), sjoboptions.Weather.cron); } else { RecurringJob.RemoveIfExists("weather"); }
        if (sjoboptions.Stocks.enabled) { RecurringJob.AddOrUpdate<Stocks>("stocks", x => x.Job(null!), sjoboptions.Stocks.cron); } else { RecurringJob.RemoveIfExists("stocks"); }
        if (sjoboptions.News.enabled) { RecurringJob.AddOrUpdate<News>("news", x => x.Job(null!), sjoboptions.News.cron); } else { RecurringJob.RemoveIfExists("news"); }

        // The id string is the key for both AddOrUpdate and RemoveIfExists, so renaming it would
        // leave a job stored under the old id.
        if (sjoboptions.OnlineChecker.enabled) { RecurringJob.AddOrUpdate<UpdatePingPongJobs>("update-online-checker", x => x.OnlineChecker(null!), sjoboptions.OnlineChecker.cron); } else { RecurringJob.RemoveIfExists("update-online-checker"); }
        if (sjoboptions.UpdateDateTime.enabled) { RecurringJob.AddOrUpdate<UpdateDateTimeJobs>("update-datetime-set", x => x.BackgroundStep(null!), sjoboptions.UpdateDateTime.cron); } else { RecurringJob.RemoveIfExists("update-datetime-set"); }
        if (sjoboptions.RestartHW.enabled) { RecurringJob.AddOrUpdate<RestartHardwareJobs>("restart-display-hardware", x => x.BackgroundStep(null!), sjoboptions.RestartHW.cron); } else { RecurringJob.RemoveIfExists("restart-display-hardware"); }
        if (sjoboptions.RestartSW.enabled) { RecurringJob.AddOrUpdate<RestartSoftwareJobs>("restart-display-software", x => x.BackgroundStep(null!), sjoboptions.RestartSW.cron); } else { RecurringJob.RemoveIfExists("restart-display-software"); }
        if (sjoboptions.ImportDesigns.enabled) { RecurringJob.AddOrUpdate<ImportDesignCollectionsFromDevicesJobs>("import-design-collections-From-Devices", x => x.BackgroundStep(null!), sjoboptions.ImportDesigns.cron); } else { RecurringJob.RemoveIfExists("import-design-collections-From-Devices"); }

        if (sjoboptions.ScreenShots.enabled) { RecurringJob.AddOrUpdate<ZenroRo.Elite.Jobs.ScreenShots>("screen-shots", x => x.Job(null!), sjoboptions.ScreenShots.cron); } else { RecurringJob.RemoveIfExists("screen-shots"); }
    }
}
