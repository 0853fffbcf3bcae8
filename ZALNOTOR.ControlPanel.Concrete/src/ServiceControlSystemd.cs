/*
 * Reports the Start and Stop features and an Unknown status, but its start and stop complete at
 * once without acting; the two queries await a 1 ms delay before returning.
 */
using ZALNOTOR.ControlPanel.Abstractions;

namespace ZALNOTOR.ControlPanel.Concrete
{
    public class ServiceControlSystemd : IServiceControl
    {
        /// <summary>
        /// Start is listed, so a caller such as IdentityControl would call StartServiceAsync, which
        /// does nothing here.
        /// </summary>
        private const ServiceFeature Features = ServiceFeature.Start | ServiceFeature.Stop;

        public async Task<ServiceFeature> GetFeaturesAsync(CancellationToken cancellationToken)
        {
            await Task.Delay(1);

            return Features;
        }

        public async Task<ServiceStatus> GetStatusAsync(CancellationToken cancellationToken)
        {
            await Task.Delay(1);
            return ServiceStatus.Unknown;
        }

        public async Task StartServiceAsync(CancellationToken cancellationToken)
        {
            await Task.CompletedTask;
        }

        public async Task StopServiceAsync(CancellationToken cancellationToken)
        {
            await Task.CompletedTask;
        }
    }
}
