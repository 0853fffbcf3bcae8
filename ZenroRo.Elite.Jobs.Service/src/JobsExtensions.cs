/*
 * Wires a Hangfire-based background job system into an ASP.NET Core app: it registers the job,
 * monitoring, scheduling and locking services, configures Hangfire with in-memory storage and a
 * server, and exposes job dashboards. Each dashboard comes as an editable instance and a read-only
 * instance, each gated by an EliteAuthorizationFilter with its own role list.
 * AddEliteBackgroundJobService must run on the service collection first.
 * AddEliteBackgroundJobActivator and AddEliteBackgroundJobLifetimeEvents then take the built
 * provider and resolve the singletons registered there. The dashboards are mounted either as
 * middleware or as routed endpoints.
 */
using System;
using Microsoft.AspNetCore.Builder;
using Hangfire;
using Microsoft.Extensions.DependencyInjection;
using ZenroRo.Elite.Jobs;

using Microsoft.Extensions.Configuration;

using System.Diagnostics.CodeAnalysis;
using ZenroRo.Elite.Jobs.Service;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;
using ZenroRo.Core.Tools.Collections;
using ZenroRo.Core.Tools.Tasks;
using ZenroRo.Elite.Jobs.Abstractions;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;





namespace ZenroRo.Elite.Jobs.Service
{
    public static class JobsExtensions
    {

        /// <summary>
        /// Mounts an editable dashboard at /backgroundjobadmin for RolesWrite and a read-only one
        /// at /backgroundjobmonitor for RolesRead, plus a handler that redirects unauthorized
        /// dashboard requests.
        /// </summary>
        public static IApplicationBuilder UseEliteBackgroundJobDashboard(
                [NotNull] this IApplicationBuilder app,
               IServiceProvider serviceProvider,
              Func<EliteBackgroundJobServiceOptions, EliteBackgroundJobServiceOptions> func)
        {


            // The callback receives a fresh default options object, and its return value is
            // captured by the handler and both dashboards below.
            var baseoptions = func(new EliteBackgroundJobServiceOptions());
            // The status-code-pages handler acts only when the dashboard marked the request with
            // the NoAuthorization item, so 401 and 403 responses from other endpoints keep their
            // default handling.
            app.UseStatusCodePages(async context =>
            {
                var response = context.HttpContext.Response;

                if (context.HttpContext.Items.ContainsKey("Hangfire.Dashboard.NoAuthorization"))
                {
                    // A null or whitespace redirect target leaves the 401 response unchanged; the
                    // same holds for 403 below.
                    if (response.StatusCode == StatusCodes.Status401Unauthorized &&
                        !String.IsNullOrWhiteSpace(baseoptions.UnAuthorizedRedirect))
                    {
                        response.Redirect(baseoptions.UnAuthorizedRedirect);
                    }

                    if (response.StatusCode == StatusCodes.Status403Forbidden &&
                        !String.IsNullOrWhiteSpace(baseoptions.ForbiddenRedirect))
                    {
                        response.Redirect(baseoptions.ForbiddenRedirect);
                    }
                }
            });

            // IsReadOnlyFunc returning false lets holders of RolesWrite act on jobs from this
            // dashboard.
            var options1 = new DashboardOptions()
            {
                Authorization = new[] { new EliteAuthorizationFilter(serviceProvider, baseoptions.RolesWrite) },
                AppPath = "/backgroundjobadmin",
                DefaultRecordsPerPage = 100,
                DashboardTitle = baseoptions.DashboardTitle,
                FaviconPath = baseoptions.FaviconPath,
                DarkModeEnabled = baseoptions.DarkModeEnabled,
                StatsPollingInterval = (int)baseoptions.StatsPollingInterval.TotalMilliseconds,
                IsReadOnlyFunc = x => false
            };



            // Registered after UseStatusCodePages so the status-code middleware wraps the
            // dashboard's responses.
            app.UseHangfireDashboard("/backgroundjobadmin", options1);


            var options2 = new DashboardOptions()
            {
                Authorization = new[] { new EliteAuthorizationFilter(serviceProvider, baseoptions.RolesRead) },
                AppPath = "/backgroundjobmonitor",
                DefaultRecordsPerPage = 100,
                DashboardTitle = baseoptions.DashboardTitle,
                FaviconPath = baseoptions.FaviconPath,
                DarkModeEnabled = baseoptions.DarkModeEnabled,
                StatsPollingInterval = (int)baseoptions.StatsPollingInterval.TotalMilliseconds,
                IsReadOnlyFunc = x => true
            };

            app.UseHangfireDashboard("/backgroundjobmonitor", options2);

            return app;
        }


        /// <summary>
        /// Endpoint-routing variant with fixed role lists: "admins" get the editable route and
        /// "users" the read-only route.
        /// </summary>
        public static IEndpointConventionBuilder MapEliteBackgroundJobDashboard(
            [NotNull] this IEndpointRouteBuilder endpoints, IServiceProvider serviceProvider)
        {


            var admin = new DashboardOptions()
            {
                Authorization = new[] { new EliteAuthorizationFilter(serviceProvider, ["admins"]) },
                AppPath = "http://your-app.net",
                DefaultRecordsPerPage = 100,
                DashboardTitle = "EMC Jobs",
                FaviconPath = "what?",
                DarkModeEnabled = false,
                StatsPollingInterval = 1,
                IsReadOnlyFunc = x => false

            };

            var users = new DashboardOptions()
            {
                Authorization = new[] { new EliteAuthorizationFilter(serviceProvider, ["users"]) },
                AppPath = "http://your-app.net",
                DefaultRecordsPerPage = 100,
                DashboardTitle = "EMC Jobs",
                FaviconPath = "what?",
                DarkModeEnabled = false,
                StatsPollingInterval = 1,
                IsReadOnlyFunc = x => true

            };

            // The convention builder for the read-only route is discarded.
            endpoints.MapHangfireDashboard("/hangfirereadxx", users);



            // Only this write route's builder is returned, so conventions chained on the result
            // apply to it alone.
            return endpoints.MapHangfireDashboard("/hangfirewritexx", admin);

        }



        /// <summary>
        /// Passing no configuration selects the default branches below, which use one worker thread
        /// and default schedule options.
        /// </summary>
        public static IServiceCollection AddEliteBackgroundJobServiceForUnitTestingOnly([NotNull] this IServiceCollection services)
        {
            return services.AddEliteBackgroundJobService(null);
        }

        public static IServiceCollection AddEliteBackgroundJobService([NotNull] this IServiceCollection services, IConfiguration? configuration = null)
        {
            if (services == null)
            {
                throw new ArgumentNullException(nameof(services));
            }



            services.AddSingleton<IBackgroundJobService, BackgroundJobService>();


            // The concrete service is registered once, and both interfaces resolve to that same
            // instance, so stats and monitoring share its state.
            services.AddSingleton<BackgroundJobMonitoringService>();
            services.AddSingleton<IBackgroundJobStatsService>(x => x.GetRequiredService<BackgroundJobMonitoringService>());
            services.AddSingleton<IBackgroundJobMonitoringService>(x => x.GetRequiredService<BackgroundJobMonitoringService>());
            

            //allow us to lock on file and table writes if needed.
            services.AddSingleton<KeyedSemaphore>();
            // Same forwarding pattern: the interface and the concrete type share one instance.
            services.AddSingleton<IKeyedSemaphore>(x => x.GetRequiredService<KeyedSemaphore>());

            services.AddHangfire((serviceProvider, config) =>
            {
                // In-memory storage keeps jobs only for the life of the process.
                config.UseInMemoryStorage();
            });



            // Without configuration the worker limit is 1; otherwise it is bound from the
            // "BackgroundJobOptions" section, and keys missing from that section keep the property
            // defaults.
            if (configuration == null)
            {
                services.AddOptions<BackgroundJobOptions>()
                    .Configure((options) =>
                    {
                        options.MaxConcurrentThreads = 1;
                    });
            }
            else
            {
                services.Configure<BackgroundJobOptions>(configuration.GetSection("BackgroundJobOptions"));
            }


            // This callback runs when the server is built and reads the options registered above,
            // whichever branch supplied them.
            services.AddHangfireServer((s, x) =>
            {
                var bo = s.GetRequiredService<IOptions<BackgroundJobOptions>>();
                ArgumentNullException.ThrowIfNull(bo.Value);
                // MaxConcurrentThreads is handed to CustomTaskScheduler, which becomes the
                // server's scheduler for job execution.
                x.TaskScheduler = new CustomTaskScheduler(bo.Value.MaxConcurrentThreads);

            });


            // The empty configure delegate still registers ScheduleJobOptions, so resolving it
            // yields a default instance.
            if (configuration == null)
            {
                services.AddOptions<ScheduleJobOptions>()
                    .Configure((options) =>
                    {
                    });
            }
            else
            {
                services.Configure<ScheduleJobOptions>(configuration.GetSection("ScheduleJobOptions"));
            }
            // Resolved at startup by AddEliteBackgroundJobLifetimeEvents.
            services.AddSingleton<ScheduedJobService>();

            return services;
        }

        /// <summary>
        /// Use Activator to DI Objects within Hangfire Job classes
        /// usage: sp.AddEliteBackgroundJobActivator;
        /// </summary>
        /// <param name="serviceProvider"></param>
        /// <returns></returns>
        public static IServiceProvider AddEliteBackgroundJobActivator([NotNull] this IServiceProvider serviceProvider)
        {
            // Sets Hangfire's process-wide configuration, so job classes are built from this
            // provider; a later call replaces the activator.
            Hangfire.GlobalConfiguration.Configuration.UseActivator(new ServiceProviderJobActivator(serviceProvider));
            return serviceProvider;
        }

        public static IHostApplicationLifetime AddEliteBackgroundJobLifetimeEvents(this IHostApplicationLifetime lifetime, IServiceProvider serviceProvider)
        {

            lifetime.ApplicationStarted.Register(() =>
            {
                // ScheduedJobService is a singleton, so the scope hands back the root instance.
                using (var scope = serviceProvider.CreateScope())
                { scope.ServiceProvider.GetRequiredService<ScheduedJobService>().StartAsync(); }

            });

            lifetime.ApplicationStarted.Register(() =>
            {
                // Monitoring runs on the shared singleton from application start until
                // ApplicationStopping stops it below.
                serviceProvider.GetRequiredService<IBackgroundJobMonitoringService>().StartMonitoring();

            });

            lifetime.ApplicationStopping.Register(() =>
            {

                serviceProvider.GetRequiredService<IBackgroundJobMonitoringService>().StopMonitoring();
            });

            return lifetime;
        }
    }
}
