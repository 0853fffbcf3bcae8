/*
 * Registers the host-control backend as a singleton chosen by the operating system at startup:
 * ServiceControlWindows on Windows and ServiceControlNull on Linux and every other platform.
 */
using System.Runtime;
using System.Runtime.InteropServices;
using ZALNOTOR.ControlPanel.Abstractions;
using ZenroRo.Identity.Abstraction;
using ZenroRo.Elite.TotalClient.Abstractions.PersistenceServicesV2;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Polly;
using System.ServiceProcess;
using Polly.Retry;
using ZenroRo.IPC.Abstractions;
using ZenroRo.IPC.Concrete;


namespace ZALNOTOR.ControlPanel.Concrete
{
    public static class ControPanelCarpenter
    {
        public static IServiceCollection AddControlPanelServices(this IServiceCollection serviceCollection, IConfiguration configuration)
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                serviceCollection.AddSingleton<IServiceControl, ServiceControlWindows>();
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                // ServiceControlNull reports only the Stop feature, so on Linux IdentityControl
                // stops the host but never restarts it.
                serviceCollection.AddSingleton<IServiceControl, ServiceControlNull>();
            }
            else
            {
                serviceCollection.AddSingleton<IServiceControl, ServiceControlNull>();
            }
            // The same collection is returned so that further registrations can be chained.
            return serviceCollection;
        }
    }
}
