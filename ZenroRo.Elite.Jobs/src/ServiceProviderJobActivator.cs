/*
 * Lets Hangfire resolve job classes from the DI container, and an unregistered job type makes
 * GetRequiredService throw.
 */
using Hangfire;

using Microsoft.Extensions.DependencyInjection;

namespace ZenroRo.Elite.Jobs;

public class ServiceProviderJobActivator(IServiceProvider serviceProvider) : JobActivator
{
    private readonly IServiceProvider _serviceProvider = serviceProvider;

    public override object ActivateJob(Type type)
    {
        return _serviceProvider.GetRequiredService(type);
    }
}
