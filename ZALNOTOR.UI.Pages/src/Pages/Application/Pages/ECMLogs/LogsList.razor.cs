/*
 * Code-behind for the log list page, open to the Read policy. It turns the repeated typeFilter
 * query values into LogLevel values.
 */
using ZALNOTOR.UI.Components.Components.ECMLogs;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;

namespace ZALNOTOR.UI.Pages.Pages.Application.Pages.ECMLogs
{
    [Route("/ECM/Logs/List")]
    [Authorize("Read")]
    public partial class LogsList : ComponentBase
    {

        #region Parameter
        /// <summary>
        /// For example, ?typeFilter=Error&amp;typeFilter=Warning yields ["Error","Warning"].
        /// </summary>
        [SupplyParameterFromQuery(Name="typeFilter")]
        public string[]? typeFilterParameter { get; set; }
        #endregion

        #region Private Methdos

        private LogLevel[]? ParseEnum(string[] parameters)
        {
            if (parameters==null)
                return null;

            if (parameters.Any()==false)
                return null;

            // Enum.Parse matches names case-sensitively and throws on an unknown name; null or
            // empty input returns null rather than an empty array.
            return parameters.Select(x => Enum.Parse<LogLevel>(x)).ToArray();
        }

        #endregion
    }
}
