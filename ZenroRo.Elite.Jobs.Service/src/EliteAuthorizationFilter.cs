/*
 * Grants Hangfire dashboard access only to an authenticated user who holds every role passed to
 * the constructor. A refusal is logged and flagged in HttpContext.Items under
 * HANGFIRE_DASHBOARD_NOTAUTH, so later request code can tell that this filter refused the request.
 * With an empty role list, any authenticated user passes.
 */
using Hangfire.Annotations;
using Hangfire.Dashboard;
using Hangfire.Storage.Monitoring;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Primitives;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Net.NetworkInformation;
using Hangfire.States;

namespace ZenroRo.Elite.Jobs.Service
{
    /// <summary>
    /// This authorization filter is used to control access to the Hangfire client Dashboard.  This user needs to be authorised to view
    /// the dashboard with the following roles.
    /// </summary>
    public class EliteAuthorizationFilter : IDashboardAuthorizationFilter
    {
        /// <summary>
        /// Key of the refusal flag; it is internal so other code in this assembly can read it.
        /// </summary>
        internal const string HANGFIRE_DASHBOARD_NOTAUTH = "Hangfire.Dashboard.NoAuthorization";

        private readonly IServiceProvider serviceProvider;
        private readonly string[] requiredRoles;
        private readonly string requiredRolesflattened;
        private readonly ILogger logger;

        public EliteAuthorizationFilter(IServiceProvider serviceProvider,string[] requiredRoles)
        {
            this.serviceProvider = serviceProvider;
            this.requiredRoles = requiredRoles;
            // Built once so that each refusal log can show the full requirement.
            this.requiredRolesflattened= String.Join(",",requiredRoles);
            logger = serviceProvider.GetRequiredService<ILogger<EliteAuthorizationFilter>>();
        }

        public bool Authorize(DashboardContext context)
        {
            var httpContext = context.GetHttpContext();
            var user = httpContext.User;

            // A missing Identity counts as unauthenticated, because null is not equal to true.
            if (user.Identity?.IsAuthenticated != true)
            {
                logger.LogWarning("Attemp to access an area and user is not authenticated");
                httpContext.Items[HANGFIRE_DASHBOARD_NOTAUTH] = true;
                return false;
            }

            var username = user.Identity?.Name ?? "No Username";
            foreach (var role in requiredRoles)
            {
                // The first missing role ends the check, so the log names only that role.
                if (!user.IsInRole(role))
                {
                    // Each claim is written as its Subject and Value, joined by commas, for the
                    // warning below.
                    var allroles = string.Join(",",user.Claims?.Select(x => (string)$"{x.Subject}:{x.Value}").ToList()??new List<string>());

                    logger.LogWarning("Attemp to access an area and user, {username}, is not in role {rolename}.  " +
                        "Current roles are {allroles} but needs all of these roles {requiredRolesflattened}",
                        username,role,allroles, requiredRolesflattened);
                    httpContext.Items[HANGFIRE_DASHBOARD_NOTAUTH] = true;
                    return false;
                }
            }

            return true;
        }
    }
}
