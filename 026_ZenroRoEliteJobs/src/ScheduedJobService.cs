using Hangfire;

using Microsoft.Extensions.Options;

namespace ZenroRo.Elite.Jobs;

/// <summary>
/// Registers Hangfire recurring jobs from ScheduleJobOptions and re-registers them whenever the
/// options change.
/// </summary>
public class ScheduedJobService
{
    private readonly IOptionsMonitor<ScheduleJobOptions> optionsmonitor;

    public Task StartAsync()
    {
        // The change callback is hooked before the first upsert, so an option change arriving
        // during startup is still applied.
        optionsmonitor.OnChange(UpsertRecurringJobs);
        UpsertRecurringJobs(optionsmonitor.CurrentValue);
        return Task.CompletedTask;
    }

    public ScheduedJobService(IOptionsMonitor<ScheduleJobOptions> optionsmonitor)
    {
        this.optionsmonitor = optionsmonitor;
    }

    private ScheduleJobOptions? runningScheduleJobOptions;

    private void UpsertRecurringJobs(ScheduleJobOptions sjoboptions)
    {
        // Reference equality: the same options instance delivered twice, as by the change callback
        // plus the startup call, is registered once.
        if (runningScheduleJobOptions == sjoboptions)
        {
            return;
        }
        runningScheduleJobOptions = sjoboptions;

        // The null! argument is a placeholder; Hangfire substitutes its own token for a
        // CancellationToken parameter when the job runs. A disabled job is not removed here, so a
        // schedule registered earlier keeps running.
        if (sjoboptions.Weather.enabled) { RecurringJob.AddOrUpdate<Weather>("weather", x => x.Job(null!), sjoboptions.Weather.cron); }
        if (sjoboptions.Stocks.enabled) { RecurringJob.AddOrUpdate<Stocks>("stocks", x => x.Job(null!), sjoboptions.Stocks.cron); }
        if (sjoboptions.News.enabled) { RecurringJob.AddOrUpdate<News>("news", x => x.Job(null!), sjoboptions.News.cron); }

        if (sjoboptions.OnlineChecker.enabled) { RecurringJob.AddOrUpdate<UpdatePingPongJobs>("update-online-checker", x => x.OnlineChecker(null!), sjoboptions.OnlineChecker.cron); }
        if (sjoboptions.UpdateDateTime.enabled) { RecurringJob.AddOrUpdate<UpdateDateTimeJobs>("update-datetime-set", x => x.BackgroundStep(null!), sjoboptions.UpdateDateTime.cron); }
        if (sjoboptions.RestartHW.enabled) { RecurringJob.AddOrUpdate<RestartHardwareJobs>("restart-display-hardware", x => x.BackgroundStep(null!), sjoboptions.RestartHW.cron); }
        if (sjoboptions.RestartSW.enabled) { RecurringJob.AddOrUpdate<RestartSoftwareJobs>("restart-display-software", x => x.BackgroundStep(null!), sjoboptions.RestartSW.cron); }
        if (sjoboptions.ImportDesigns.enabled) { RecurringJob.AddOrUpdate<ImportDesignCollectionsFromDevicesJobs>("import-design-collections-From-Devices", x => x.BackgroundStep(null!), sjoboptions.ImportDesigns.cron); }

        if (sjoboptions.ScreenShots.enabled) { RecurringJob.AddOrUpdate<ZenroRo.Elite.Jobs.ScreenShots>("screen-shots", x => x.Job(null!), sjoboptions.ScreenShots.cron); }
    }
}
