/*
 * Carries out each IServiceControl call on the thread pool as blocking ServiceController work
 * against one fixed service name. A start runs only from Stopped and goes through a Polly retry
 * pipeline. A stop runs only when the status carries the Running flag, and it is not retried.
 * Errors are logged with the service name and rethrown into the returned task.
 */
using ZALNOTOR.ControlPanel.Abstractions;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;
using Polly;
using System.ServiceProcess;
using Polly.Retry;

namespace ZALNOTOR.ControlPanel.Concrete
{
    /// <summary>
    /// Controls the Windows service named ZALNOTORHost through ServiceController. Blocking SCM calls
    /// run on the thread pool, and each wait is limited to 30 seconds.
    /// </summary>
    public class ServiceControlWindows : IServiceControl
    {
        /// <summary>
        /// Both features are listed, so IdentityControl restarts the service after each stop it
        /// performs.
        /// </summary>
        private const ServiceFeature Features = ServiceFeature.Start | ServiceFeature.Stop;
        private readonly ResiliencePipeline pipeline;
        private ILogger<ServiceControlWindows> _logger { get; set; }
        private string ServiceName { get; set; } = "ZALNOTORHost";
        readonly TimeSpan TaskTimeout = TimeSpan.FromMilliseconds(30000);

        public ServiceControlWindows(ILogger<ServiceControlWindows> logger)
        {
            _logger = logger;

            // Only InvalidOperationException is retried, which ServiceController raises when the
            // service cannot be found or started. Exponential backoff from 3 s gives delays of
            // about 3, 6 and 12 s, with jitter, so there are up to four attempts.
            var retryOptions = new RetryStrategyOptions()
            {
                ShouldHandle = new PredicateBuilder().Handle<InvalidOperationException>(),
                BackoffType = DelayBackoffType.Exponential,
                UseJitter = true,
                MaxRetryAttempts = 3,
                Delay = TimeSpan.FromSeconds(3),
            };

            // The wait timeout from WaitForStatus throws System.ServiceProcess.TimeoutException,
            // which the predicate does not match, so a 30 s wait that runs out is not retried.
            pipeline = new ResiliencePipelineBuilder().AddRetry(retryOptions).Build();
        }

        public Task<ServiceFeature> GetFeaturesAsync(CancellationToken cancellationToken)
        {
            try
            {
                return Task.Run(DoGetFeaturesAsyncWork);
            }
            catch (Exception exc)
            {
                _logger.LogError(exc, $"{ServiceName} was unable to return its features because: {exc.Message}");
                throw;
            }
        }

        ServiceFeature DoGetFeaturesAsyncWork()
        {
            return Features;
        }

        public  Task<ServiceStatus> GetStatusAsync(CancellationToken cancellationToken)
        {
            return Task.Run(DoGetStatusAsyncWork);
        }

        /// <summary>
        /// A new controller is opened for each call and the status is read once. Any status not
        /// listed maps to Unknown. Lookup errors, such as a service that is not installed, are
        /// logged and rethrown.
        /// </summary>
        ServiceStatus DoGetStatusAsyncWork()
        {
            ServiceStatus returnStatus = ServiceStatus.Unknown;
            try
            {
                using (var controller = new ServiceController(ServiceName))
                {
                    switch (controller.Status)
                    {
                        case ServiceControllerStatus.Running:
                            returnStatus = ServiceStatus.Running;
                            break;
                        case ServiceControllerStatus.Stopped:
                            returnStatus = ServiceStatus.Stopped;
                            break;
                        case ServiceControllerStatus.Paused:
                            returnStatus = ServiceStatus.Paused;
                            break;
                        case ServiceControllerStatus.StartPending:
                            returnStatus = ServiceStatus.StartPending;
                            break;
                        case ServiceControllerStatus.StopPending:
                            returnStatus = ServiceStatus.StopPending;
                            break;
                        case ServiceControllerStatus.PausePending:
                            returnStatus = ServiceStatus.PausePending;
                            break;
                        case ServiceControllerStatus.ContinuePending:
                            returnStatus = ServiceStatus.ContinuePending;
                            break;
                        default:
                            returnStatus = ServiceStatus.Unknown;
                            break;
                    }
                }
            }
            catch (Exception exc)
            {
                _logger.LogError(exc, $"{ServiceName} was unable to return its status because: {exc.Message}");
                throw;
            }
            return returnStatus;
        }

        public Task StartServiceAsync(CancellationToken cancellationToken)
        {
            return Task.Run(DoStartServiceWork);
        }

        void DoStartServiceWork()
        {
            var status = DoGetStatusAsyncWork();
            // A start runs only from Stopped; Running and every pending state, StopPending
            // included, return without action.
            if (status != ServiceStatus.Stopped) return;
            try
            {
                pipeline.Execute(() =>
                {
                    // Each retry creates a fresh controller and calls Start again before waiting
                    // up to 30 s for Running.
                    using (var controller = new ServiceController(ServiceName))
                    {
                        controller.Start();
                        controller.WaitForStatus(ServiceControllerStatus.Running, TaskTimeout);
                    }
                });
            }
            catch (Exception exc)
            {
                _logger.LogError(exc, $"{ServiceName} was unable to START because of an error: {exc.Message}");
                throw;
            }
        }

        public Task StopServiceAsync(CancellationToken cancellationToken)
        {
            return Task.Run(DoStopServiceWork);
        }

        void DoStopServiceWork()
        {
            var status = DoGetStatusAsyncWork();
            // The stop returns without acting unless the status carries the Running flag.
            if (status.HasFlag(ServiceStatus.Running) == false) return;
            try
            {
                using (var controller = new ServiceController(ServiceName))
                {
                    // There is no retry: a failed stop or a 30 s wait that runs out is logged and
                    // rethrown at once.
                    controller.Stop();
                    controller.WaitForStatus(ServiceControllerStatus.Stopped, TaskTimeout);
                }
            }
            catch (Exception exc)
            {
                _logger.LogError(exc, $"{ServiceName} was unable to STOP because of an error: {exc.Message}");
                throw;
            }
        }
    }
}
