/*
 * Routes the scan report list under the "Maintenance and Troubleshooting" policy and reads Action
 * and ID from the query string.
 */
using ZALNOTOR.UI.Pages.Components;

using ZALNOTOR.UI.Pages.Components.Breadcrumbs;

using ZALNOTOR.UI.Components.Components.ECMLogs;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;

namespace ZALNOTOR.UI.Pages.Pages.Application.Pages.ScanReports
{

    [Authorize("Maintenance and Troubleshooting")]
    [Route("/ECM/ScanReports/List")]
    public partial class ScanReportsList : ComponentBase
    {
        /// <summary>
        /// Supplied by dependency injection.
        /// </summary>
        [Inject] private NavigationManager? NavigationManager { get; set; }

        #region Querie
        /// <summary>
        /// With no Name given, the query key is the property name, as in ?Action=x&amp;ID=y.
        /// </summary>
        [SupplyParameterFromQuery]
        public string? Action { get; set; }

        [SupplyParameterFromQuery]
        public string? ID { get; set; }

        #endregion
        /// <summary>
        /// Only defers to the base, so no extra setup runs here.
        /// </summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();
        }
    }
}
