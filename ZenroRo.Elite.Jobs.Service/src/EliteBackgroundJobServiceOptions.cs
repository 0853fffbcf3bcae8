using System;
using Hangfire;

namespace ZenroRo.Elite.Jobs.Service
{
    /// <summary>
    /// Init-only settings are fixed once bound or initialised. Both role arrays default to empty,
    /// and EliteAuthorizationFilter admits any signed-in user when given an empty array.
    /// StatsPollingInterval defaults to 5000 ms. DashboardTitle defaults to an empty string, not
    /// null, and ForbiddenRedirect also defaults to empty.
    /// </summary>
    public record EliteBackgroundJobServiceOptions
    {
        /// <summary>
        /// Gets or sets the set of roles that are required to see the Hangfire dashboard
        /// write access.  Note that all roles are required
        /// </summary>
        public string[] RolesWrite { get; init; } = Array.Empty<string>();

        /// <summary>
        /// Gets or sets the set of roles that are required to see the Hangfire dashboard
        /// read access.  Note that all roles are required
        /// </summary>
        public string[] RolesRead { get; init; } = Array.Empty<string>();

        /// <summary>
        /// Gets or sets the default path for Hangfire jobs
        /// </summary>
        public string AppPath { get; init; } = "/";

        /// <summary>
        /// Gets or sets the title to display in the Hangfire UI navigation bar. Uses 'Hangfire Dashboard' if null or not specified.
        /// </summary>
        public string DashboardTitle { get; init; } = string.Empty;

        /// <summary>
        /// Gets or sets the path to an ICO icon to display in the browser tab. If not specified or uses a file that doesn't exists, uses default icon.
        /// </summary>
        public string FaviconPath { get; init; } = @"favicon.ico";

        /// <summary>
        /// Gets or sets whether to enable or disable the switch to dark mode functionality
        /// </summary>
        public bool DarkModeEnabled { get; init; } = true;

        /// <summary>
        /// Gets or sets how often the statistics is polled.
        /// </summary>
        public TimeSpan StatsPollingInterval { get; init; } = TimeSpan.FromMilliseconds(5000);

        /// <summary>
        /// Gets or sets the route to redirect to if the user is not authorzed.
        /// </summary>
        public string UnAuthorizedRedirect { get; init; } = "/account/login";

        /// <summary>
        /// Gets or sets the route to redirect to if the user is forbidden.
        /// </summary>
        public string ForbiddenRedirect { get; init; } = string.Empty;
    }
}
