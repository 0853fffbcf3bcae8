/*
 * Sends data from a Blazor component to the browser as a file download. DownloadObjectAsJson
 * serializes an object to indented JSON, puts the UTF-8 bytes in a memory stream and hands it to
 * Download. Download streams it to a function in a JavaScript module through a
 * DotNetStreamReference. The isDownloading flag is shared by Download and
 * HandleBackgroundProgressChange, and each change to it is followed by a request to re-render.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Logging;
using Microsoft.FluentUI.AspNetCore.Components;
using Microsoft.JSInterop;
using System.Net.Http.Json;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace ZALNOTOR.UI.Components.Components.Tasks;

public partial class DownloadHidden : ComponentBase
{
    #region Razor Variables
    #endregion

    #region Razor Bindings

    /// <summary>
    /// Set while a download or background progress is under way; only the finally block of Download
    /// clears it.
    /// </summary>
    private bool isDownloading = false;

    #endregion

    #region Injected Dependencies

    [Inject]
    private IJSRuntime JSRuntime { get; set; }

    [Inject]
    private ILogger<DownloadHidden> Logger { get; set; }

    #endregion

    #region Parameters
    /// <summary>
    /// Set to true to allow the progress bar to be seen when downloading.
    /// </summary>
    [Parameter]
    public bool Visible { get; set; } = false;
    #endregion

    #region Protected Members

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();
    }

    #endregion

    #region Public Members

    public async Task DownloadObjectAsJson(object obj, string fileNameWithoutExtension)
    {
        if (obj == null) throw new ArgumentNullException(nameof(obj));

        if (string.IsNullOrEmpty(fileNameWithoutExtension)) throw new ArgumentException("'fileNameWithoutExtension' cannot be null or empty.", nameof(fileNameWithoutExtension));

        // With MaxDepth 10, serialization throws for object graphs nested deeper than ten levels.
        string text = JsonSerializer.Serialize(obj, new JsonSerializerOptions { MaxDepth = 10, WriteIndented = true });

        // For example, a name of report gives report.json.
        string fileName = $"{fileNameWithoutExtension ?? obj.GetType().Name}.json";

        // The stream is disposed only after Download returns, because the browser reads it during
        // that call.
        using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(text)))
        {
            await this.Download(ms, fileName);
        }
    }

    /// <summary>
    /// Failures are logged and not rethrown, so the caller's await completes normally even when the
    /// download fails.
    /// </summary>
    public async Task Download(Stream stream, string filename)
    {
        try
        {
            isDownloading = true;
            InvokeAsync(this.StateHasChanged);

            using (var streamRef = new DotNetStreamReference(stream: stream))
            {
                // The module is imported on each call and disposed right after the download call
                // returns.
                var jsModule = await JSRuntime.InvokeAsync<IJSObjectReference>("import", JAVASCRIPT_FILE);

                await jsModule.InvokeVoidAsync("downloadFileFromStream", filename, streamRef);

                await jsModule.DisposeAsync();
            }

            Logger.LogDebug($"Downloaded Completed");
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, $"Failed to download");
        }
        finally
        {
            isDownloading = false;
            InvokeAsync(this.StateHasChanged);
        }
    }

    /// <summary>
    /// Shows the progress bar while a background download reports its progress.
    /// </summary>
    public Task HandleBackgroundProgressChange(ZenroRo.Core.Tools.BackgroundProgress.BackgroundProgressDTOs progress)
    {
        isDownloading = true;
        return InvokeAsync(this.StateHasChanged);
    }

    #endregion

    #region Private Members

    /// <summary>
    /// Built from the executing assembly's name so the script resolves under the _content
    /// static-asset path of this component library.
    /// </summary>
    private static readonly string JAVASCRIPT_FILE = @$"./_content/{Assembly.GetExecutingAssembly().GetName().Name}/Components/Tasks/DownloadHidden.razor.js";

    #endregion
}
