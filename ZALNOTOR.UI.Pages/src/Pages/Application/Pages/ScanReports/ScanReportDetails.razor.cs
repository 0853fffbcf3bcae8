/*
 * Routes the details page for one scan job under the "Maintenance and Troubleshooting" policy.
 */
using ZALNOTOR.UI.Pages.Components;
using ZALNOTOR.UI.Components.Components.Scans;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using ZALNOTOR.UI.Pages.Components.Breadcrumbs;

namespace ZALNOTOR.UI.Pages.Pages.Application.Pages.ScanReports
{
    [Route("/ECM/ScanReports/Details/{ScanJobUUID}")]
    [Authorize("Maintenance and Troubleshooting")]
    public partial class ScanReportDetails : ComponentBase
    {
        /// <summary>
        /// Filled from the final URL segment; the template has no constraint, so any text is
        /// accepted here.
        /// </summary>
        [Parameter] public string ScanJobUUID { get; set; }
    }
}
