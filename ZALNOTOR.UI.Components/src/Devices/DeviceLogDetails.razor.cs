using ZALNOTOR.UI.Components.Components.Common;
using ZALNOTOR.UI.Components.Components.Tasks;
using ZenroRo.Elite.TotalClient.Abstractions;
using ZenroRo.Elite.TotalClient.Abstractions.CommonV2;
using ZenroRo.Elite.TotalClient.Abstractions.DeviceV2;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using ZenroRo.FluentUI.Common;
using ZenroRo.Web.Tools.Paint;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using System.Linq;
using System.Threading;
using Microsoft.FluentUI.AspNetCore.Components;
using Microsoft.FluentUI.AspNetCore.Components.Icons;

namespace ZALNOTOR.UI.Components.Components.Devices
{
    /// <summary>
    /// Displays the details of a single log entry recorded by a device.
    /// </summary>
    public partial class DeviceLogDetails : DataFetcherComponent<DeviceLogDetails.DeviceLogWrapper>
    {
        /// <summary>
        /// Logger for errors
        /// </summary>
        private readonly ILogger<CEGlobalState> _logger;

        /// <summary>
        /// Gets or sets the log entry UUID.
        /// </summary>
        /// <value>
        /// The log entry UUID.
        /// </value>
        [Parameter]
        public string LogEntryUUID { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the device UUID.
        /// </summary>
        /// <value>
        /// The device UUID.
        /// </value>
        [Parameter]
        public string DeviceUUID { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the navigation service.
        /// </summary>
        /// <value>The navigation service.</value>
        [Inject]
        private IEliteNavigationService NavigationService { get; set; } = default!;

        /// <summary>
        /// Gets or sets the device service V2.
        /// </summary>
        /// <value>The device service V2.</value>
        [Inject]
        private IDeviceServiceV2 DeviceServiceV2 { get; set; } = default!;

        /// <summary>
        /// Gets or sets the hidden download control.
        /// </summary>
        /// <value>The download hidden control.</value>
        private DownloadHidden _downloadhiddencontrol { get; set; } = default!;

        /// <summary>
        /// Handles the click event of the export button.
        /// </summary>
        /// <param name="mouseEventArgs">The mouse event arguments.</param>
        public Task ButtonExportClick(MouseEventArgs mouseEventArgs)
        {
            // The snapshot is null before the first load completes. In that case the export throws
            // instead of writing an empty file.
            var data = GetDataSnapshot();
            ArgumentNullException.ThrowIfNull(data, "_data");

            // The whole wrapper, header included, is serialized to JSON under the name "Logs".
            return _downloadhiddencontrol.DownloadObjectAsJson(data, "Logs");
        }

		/// <inheritdoc/>
		protected override Task<DataFetcherComponent<DeviceLogWrapper>.DataFetcherOptions> SetDataFetcherOptionsAsync(DataFetcherComponent<DeviceLogDetails.DeviceLogWrapper>.DataFetcherOptions options)
		{
            // An EntityNotFoundException during a fetch sends the user to the DeviceLogs area list
            // instead of leaving them on this page.
            options.DataFetchExceptions = [typeof(EntityNotFoundException)];
			options.OnDataFetchExceptionGotoURI = NavigationService.GetAreaList("DeviceLogs");
			// The default is null, so the markup shows a progress bar until the first fetch
			// succeeds.
			options.DefaultValue = default(DeviceLogWrapper);
			// Events raised by the device service trigger a new fetch, which keeps the page
			// current.
			options.AutomaticRefreshEvents = [
                            CreateRefreshEvent(DeviceServiceV2),
                ];
			return base.SetDataFetcherOptionsAsync(options);
		}

		/// <inheritdoc/>
		protected override async Task<DeviceLogWrapper> GetDataBackgroundAsync(CancellationToken cancellationToken)
        {
            // Loads every log of the device and filters it in memory, so the cost grows with the
            // size of the device's log, not with one entry.
            var logList = await DeviceServiceV2.GetDeviceLogsAsync(DeviceUUID, CancellationToken.None);

            try
            {
                // First throws when no entry matches the UUID, and when several match only the
                // first is shown. The failure is logged and rethrown below.
                var data = logList.Where(x => x.LogEntryUUID == LogEntryUUID).First();
                var result = new DeviceLogWrapper
                {
                    DeviceLogDetailsHeader = data,
                };

                return result;
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "Error getting device log data");
                // The original exception is kept as the inner exception so the cause survives the
                // rethrow.
                throw new Exception("Error getting device log data", ex);
            }
        }

        /// <summary>
        /// Represents a device log wrapper that is used in the DeviceLogDetails component.
        /// </summary>
        public record DeviceLogWrapper
        {
            /// <summary>
            /// Gets the header information of the device log wrapper.
            /// </summary>
            /// <value>
            /// The header information.
            /// </value>
            public required DeviceLogEntryDTOV2 DeviceLogDetailsHeader { get; init; }
        }
    }
}
