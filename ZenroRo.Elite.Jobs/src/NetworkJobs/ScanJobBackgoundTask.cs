using ZenroRo.Elite.TotalClient.Abstractions.ScannerV2;
using Microsoft.Extensions.Logging;
using Hangfire;
using Hangfire.Console;
using Hangfire.Server;

namespace ZenroRo.Elite.Jobs.NetworkJobs;

/// <summary>
/// Runs a stored scan job as a background job: starts it and follows it until it has finished.
/// </summary>
public class ScanJobBackgoundTask
{
	private static readonly TimeSpan PollInterval = TimeSpan.FromSeconds(1);

	private readonly IScanningServiceV2 scanningService;

	private readonly ILogger<ScanJobBackgoundTask> logger;

	public ScanJobBackgoundTask(IScanningServiceV2 scanningService, ILogger<ScanJobBackgoundTask> logger)
	{
		this.scanningService = scanningService;
		this.logger = logger;
	}

	[DisableConcurrentExecution(0)]
	[AutomaticRetry(Attempts = 0)]
	public async Task BackgroundStep(PerformContext? context, string scanJobUUID)
	{
		context.WriteLine($"Starting scan job {scanJobUUID}");
		await scanningService.StartScanJobAsync(scanJobUUID);

		var progress = context.WriteProgressBar();
		GetScanJobHistoryResponseDTO job;
		do
		{
			await Task.Delay(PollInterval);
			job = await scanningService.GetScanJobHistoryAsync(scanJobUUID);
			progress.SetValue(job.PercentComplete);
		}
		while (job.IsRunning);

		logger.LogInformation("Scan job {ScanJobUUID} finished: {New} new, {Existing} existing, {Missing} missing displays", scanJobUUID, job.NumberOfNewDevices, job.NumberOfExistingDevices, job.NumberOfMissingDevices);
		context.WriteLine($"Finished: {job.NumberOfNewDevices} new, {job.NumberOfExistingDevices} existing, {job.NumberOfMissingDevices} missing displays");
	}
}
