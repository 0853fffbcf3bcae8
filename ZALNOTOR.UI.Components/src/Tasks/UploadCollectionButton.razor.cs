using ZenroRo.Core.Tools.Abstractions.IO;
using ZenroRo.Elite.TotalClient.Abstractions.NotificationV2;
using ZenroRo.Elite.TotalClient.Abstractions.RemoteServicesV2;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.FluentUI.AspNetCore.Components;
using System.Threading.Tasks;

namespace ZALNOTOR.UI.Components.Components.Tasks;

public partial class UploadCollectionButton : ComponentBase
{
    #region Private Variables

    /// <summary>
    /// Only the most recently selected file is kept. Although the input allows several files, only
    /// e.File is used.
    /// </summary>
    private IBrowserFile selectedFile;
    private FluentDialog _uploadDialog;

    private bool Hidden { get; set; } = true;

    /// <summary>
    /// Files the browser reports with this zip MIME type or with application/zip are accepted. The content type
    /// comes from the browser, so some zip files may carry a different value.
    /// </summary>
    private readonly string mimeType = "application/x-zip-compressed";
    private readonly bool _trapFocus = true;
    private readonly bool _modal = true;
    private readonly bool _preventScroll = true;

    #endregion

    #region Injected Dependencies

    [Inject]
    private IRemoteServiceV2 remoteServiceV2 { get; set; }

    [Inject]
    private ILogger<UploadCollectionButton> Logger { get; set; }

    [Inject]
    private ITempFileService TempFileService { get; set; }

    [Inject]
    private INotificationServiceV2 Notifications { get; set; }


    #endregion


    #region Parameters

    [Parameter]
    public string DeviceUUID { get; set; }

    #endregion

    #region Protected Members

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();
    }

    #endregion

    #region Private Members
    /// <summary>
    /// Sets the selected file.
    /// </summary>
    /// <param name="e"></param>
    private void HandleFileSelected(InputFileChangeEventArgs e)
    {
        selectedFile = e.File;
    }

    /// <summary>
    /// Causes the file to be uploaded after the upload button is clicked.
    /// </summary>
    /// <param name="e"></param>
    /// <returns></returns>
    private async Task OnUploadButtonClicked(MouseEventArgs e)
    {
        if (selectedFile == null)
        {
            Logger.LogWarning("No file selected.");
            ShowDialogBox();
            return;
        }

        // A missing file and a wrong file type both show the same error dialog.
        if (selectedFile.ContentType != mimeType && selectedFile.ContentType != "application/zip")
        {
            Logger.LogWarning("Invalid file type.");
            ShowDialogBox();
            return;
        }

        try
        {
            // The scoped temp file is created and disposed, but the upload reads straight from the
            // browser stream and does not use it.
            using (var tempFileScope = TempFileService.CreateScopedTempFile())
            {
                // The read limit is 1024*1024*1000 bytes, about 1000 MiB. Larger files throw, and
                // the catch below reports that as an upload failure.
                using (var fileStream = selectedFile.OpenReadStream(maxAllowedSize: 1024 * 1024 * 1000))
                {
                    await this.remoteServiceV2.UploadCollection(DeviceUUID, fileStream, RemoteServiceDefaults.UploadCollectionTimeout);
                }
            }

            Logger.LogDebug($"File uploaded successfully.");
        }
        catch (Exception ex)
        {
            // The user is notified before the error is logged, so that both happen for every
            // failure.
            await this.Notifications.PushNotificationAsync("Failed to upload file.", MessageTypes.Error);
            Logger.LogError(ex, "Failed to upload file.");
        }
    }

    protected override void OnAfterRender(bool firstRender)
    {
        // The dialog is hidden only after the first render, because _uploadDialog is assigned only
        // once rendering has set the @ref.
        if (firstRender)
        {
            //When the razor component is initialized hide the dialog box
            _uploadDialog.Hide();
        }
    }

    /// <summary>
    /// Show the dialog box
    /// </summary>
    private void ShowDialogBox()
    {
        _uploadDialog.Show();
    }

    /// <summary>
    /// Close the Dialog box.
    /// </summary>
    private void OnClose()
    {
        _uploadDialog.Hide();
    }

    /// <summary>
    /// If the dialog request is dismissed close the dialog box.
    /// </summary>
    /// <param name="args"></param>
    private void OnDismiss(DialogEventArgs args)
    {
        // Only a dismissal with Reason "dismiss" closes the dialog. Other reasons and null args
        // are ignored.
        if (args != null && args.Reason is "dismiss")
            _uploadDialog.Hide();
    }

    #endregion
}
