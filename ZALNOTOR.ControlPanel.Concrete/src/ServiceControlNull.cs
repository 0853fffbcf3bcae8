/*
 * Controls the host by process name instead of through a service manager. Status is Running when
 * any process with that name exists and Stopped otherwise. Start does nothing, and the feature set
 * is only Stop. A stop sends a shutdown message over IPC and polls every 500 ms. If processes
 * remain after 30 seconds, it kills them.
 */
using ZALNOTOR.ControlPanel.Abstractions;

using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;
using System.Diagnostics;
using ZenroRo.IPC.Abstractions;
using ZenroRo.IPC.Concrete;
using Microsoft.Extensions.Logging;

namespace ZALNOTOR.ControlPanel.Concrete
{
    public class ServiceControlNull : IServiceControl
    {
        private const string ProcessName = "ZALNOTOR.UI.Host";
        /// <summary>
        /// Because Start is missing from this set, IdentityControl never calls StartServiceAsync on
        /// this backend.
        /// </summary>
        private const ServiceFeature Features = ServiceFeature.Stop;
        private readonly IIPCSender _ipcSender;
        private ILogger<ServiceControlNull> _logger { get; set; }

        public  ServiceControlNull(IIPCSender ipcSender,ILogger<ServiceControlNull> logger)
        {
            _ipcSender = ipcSender;
            _logger = logger;
        }

        public Task<ServiceFeature> GetFeaturesAsync(CancellationToken cancellationToken)
        {
            return Task.FromResult(Features);
        }

        public Task<ServiceStatus> GetStatusAsync(CancellationToken cancellationToken)
        {
            // Only Running or Stopped can come back, since a process either exists or does not.
            var processList = Process.GetProcessesByName(ProcessName);

            if (processList.Any()) return Task.FromResult(ServiceStatus.Running);

            return Task.FromResult(ServiceStatus.Stopped);
        }

        public async Task StartServiceAsync(CancellationToken cancellationToken)
        {
            await Task.CompletedTask;
        }

        public async Task StopServiceAsync(CancellationToken cancellationToken)
        {
            var processList = Process.GetProcessesByName(ProcessName);
            if (processList.Any())
            {
                // The shutdown message is sent only when a matching process is found; with none,
                // the loop below never runs.
                _ipcSender.SendShutdown(PipeNames.ShutdownPipeName);
            }

            var stopwatch = new Stopwatch();
            stopwatch.Start();
            // At 30000 ms with a 500 ms delay per round, the loop polls about 60 times before it
            // falls back to killing.
            int timeLimit = 30000;

            while (processList.Any())
            {
                if(stopwatch.ElapsedMilliseconds >= timeLimit)
                {
                    // The processes killed are those from the most recent snapshot. A failed kill
                    // is logged and skipped, and the loop exits after one pass without waiting for
                    // the processes to exit.
                    foreach (var process in processList)
                    {
                        try
                        {
                            process.Kill();
                        }
                        catch (Exception ex)
                        {
                            _logger.LogError(ex, "Failed to kill ECM process");
                        }
                              
                    }
                    break;
                }

                processList = Process.GetProcessesByName(ProcessName);
                // If the token is cancelled, Task.Delay throws, which ends the wait without
                // killing anything.
                await Task.Delay(500,cancellationToken);
            }

            stopwatch.Stop();
        }
    }
}
