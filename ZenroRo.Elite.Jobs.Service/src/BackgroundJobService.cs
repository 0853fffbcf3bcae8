/*
 * Thin task-returning wrappers over Hangfire's static BackgroundJob client. Each enqueue method
 * returns the new job id in an already completed task, and the stop method deletes a job by its
 * id. The cancellation tokens are accepted but not used.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using ZenroRo.Elite.Jobs.Abstractions;
using ZenroRo.Elite.Jobs.NetworkJobs;
using Hangfire;
using Hangfire.Server;
using Hangfire.Storage.Monitoring;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace ZenroRo.Elite.Jobs.Service
{
    /// <summary>
    /// Background Job Service
    /// </summary>
    public class BackgroundJobService : IBackgroundJobService
    {
        /// <summary>
        /// ILogger object 
        /// </summary>
        private readonly ILogger<BackgroundJobService> logger;

        public BackgroundJobService(ILogger<BackgroundJobService> logger)
        {
            this.logger = logger;
        }

        /// <summary>
        /// Start a Background Task
        /// </summary>
        public Task<string> StartBackgroundJobAsync<T>([NotNull] Expression<Action<T>> methodCall, CancellationToken cancellationToken)
        {
            return Task.FromResult(BackgroundJob.Enqueue<T>(methodCall));
        }

        public Task<string> StartBackgroundJobAsync([NotNull] Expression<Action> methodCall, CancellationToken cancellationToken)
        {
            return Task.FromResult(BackgroundJob.Enqueue(methodCall));
        }

        public Task<string> StartScanJobBackgoundJobAsync(string ScanJobUUID, CancellationToken cancellationToken)
        {
            // Hangfire stores the method call with its argument values, so ScanJobUUID is
            // serialized with the job and handed to BackgroundStep when a worker runs it.
            return Task.FromResult(BackgroundJob.Enqueue<ScanJobBackgoundTask>(x => x.BackgroundStep(null, ScanJobUUID)));
        }

        /// <summary>
        /// Stop a background job
        /// </summary>
        public Task StopBackgroundJobAsync(string jobId, CancellationToken cancellationToken)
        {
            // Delete returns false when the job could not be moved to the deleted state; that case
            // is only logged, and the returned task still completes normally.
            var result = BackgroundJob.Delete(jobId);
            if (!result)
                logger.LogDebug($"Background job {jobId} was not found; Attempt to stop failed");

            return Task.CompletedTask;
        }
    }
}
