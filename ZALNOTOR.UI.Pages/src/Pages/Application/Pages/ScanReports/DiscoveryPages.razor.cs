/*
 * Routes the discovery list page for the "Maintenance and Troubleshooting" policy.
 */
using ZALNOTOR.UI.Components.Components.Discovery;
using ZALNOTOR.UI.Components.Components.ECMLogs;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;

namespace ZALNOTOR.UI.Pages.Pages.Application.Pages.ScanReports
{
    [Route("/ECM/Discovery/List")]
    [Authorize("Maintenance and Troubleshooting")]
    public partial class DiscoveryPage : ComponentBase
    {
        /// <summary>
        /// The route template has no segments for ip or ports, so routing never fills them.
        /// </summary>
        [Parameter] public string? ip { get; set; }
        [Parameter] public string? ports { get; set; }
    }
}
