/*
 * Sends data from the server to the browser as a file download and shows a progress bar while a
 * download runs. DownloadObjectAsJson serializes an object to indented UTF-8 JSON and hands a
 * memory stream to Download. Download imports a JavaScript module and streams the data to its
 * downloadFileFromStream function through a DotNetStreamReference. isDownloading is set when
 * Download starts and cleared in finally. The progress bar shows only while that flag is set and
 * the Visible parameter is true.
 */
#pragma warning disable 1591

using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using System;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace ZALNOTOR.ControlPanel.UI.Components.Shared
{
    public class DownloadHidden : Microsoft.AspNetCore.Components.ComponentBase
    {
        /// <summary>
        /// Computed once per process, following the _content/&lt;assembly name&gt; static-asset
        /// layout. The .razor.js module must therefore ship beside the component in that library.
        /// </summary>
        private static readonly string JAVASCRIPT_FILE = "./_content/" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "/Components/Shared/DownloadHidden.razor.js";

        private bool isDownloading = false;
        [Inject] private IJSRuntime JSRuntime { get; set; }
        [Inject] private ILogger<DownloadHidden> Logger { get; set; }
        [Parameter] public bool Visible { get; set; }

        protected override System.Threading.Tasks.Task OnInitializedAsync()
        {
            return base.OnInitializedAsync();
        }

        /// <summary>
        /// Throws for a null object or a null or empty name before any serialization. Otherwise the
        /// name gets .json appended, so "backup" becomes backup.json.
        /// </summary>
        public async Task DownloadObjectAsJson(object obj, string fileNameWithoutExtension)
        {
            if (null == obj)
            {
                throw new ArgumentNullException(nameof(obj));
            }

            if (string.IsNullOrEmpty(fileNameWithoutExtension))
            {
                throw new ArgumentException($"'{nameof(fileNameWithoutExtension)}' cannot be null or empty.", nameof(fileNameWithoutExtension));
            }

            // MaxDepth = 10 makes Serialize throw a JsonException for graphs nested deeper than
            // ten levels. That exception reaches the caller, because it is raised before
            // Download's try block.
            string json = JsonSerializer.Serialize(obj, new JsonSerializerOptions { WriteIndented = true, MaxDepth = 10 });

            string filename = fileNameWithoutExtension is null ? $"{obj.GetType().Name}.json" : $"{fileNameWithoutExtension}.json";
            using MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(json));

            await Download(ms, filename);
        }

        /// <summary>
        /// Failures while importing the module or transferring the stream are logged and swallowed.
        /// The returned task completes normally even when the download fails.
        /// </summary>
        public async Task Download(Stream stream, string filename)
        {
            try
            {
                isDownloading = true;
                InvokeAsync(StateHasChanged);

                // With leaveOpen false, the reference takes ownership of the stream, so the
                // caller's stream is disposed at the end of this using block.
                using (var streamRef = new DotNetStreamReference(stream: stream, leaveOpen: false))
                {
                    // The module is imported on each call and disposed afterwards, so nothing is
                    // kept between downloads.
                    var jsModule = await JSRuntime.InvokeAsync<IJSObjectReference>("import", JAVASCRIPT_FILE);
                    await jsModule.InvokeVoidAsync("downloadFileFromStream", filename, streamRef);
                    await jsModule.DisposeAsync();
                }

                Logger.LogDebug($"Downloaded Completed");
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Failed to download");
            }
            finally
            {
                // Runs on both success and failure, so the progress bar hides once the transfer
                // ends either way.
                isDownloading = false;
                InvokeAsync(StateHasChanged);
            }
        }

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentProgress>(0);
            // The bar appears only when the parent sets Visible and a download is in progress.
            __builder.AddComponentParameter(1, nameof(Microsoft.FluentUI.AspNetCore.Components.FluentProgress.Visible), Visible && isDownloading);
            __builder.CloseComponent();
        }
    }
}
#pragma warning restore 1591
