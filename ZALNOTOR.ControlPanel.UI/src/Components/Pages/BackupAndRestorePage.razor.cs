/*
 * Renders a page that backs up the whole system as a downloadable file and restores it from an
 * uploaded file, both through IIdentityControl. The click handlers set isTaskInProgress and start
 * the async work without awaiting it. That flag disables both buttons and shows the progress bar
 * until the work's finally block clears it and re-renders. A restore needs HandleFileSelected to
 * have opened fileStream first, and that stream is used once and then disposed.
 */
using ZALNOTOR.ControlPanel.Abstractions;
using ZALNOTOR.ControlPanel.UI.Components.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.FluentUI.AspNetCore.Components;

namespace ZALNOTOR.ControlPanel.UI.Components.Pages;

[Route("/backupandrestore")]
public class BackupAndRestorePage : ComponentBase
{
    [Inject]
    private IIdentityControl IdentityControl { get; set; } = default!;

    [Inject]
    private IToastService ToastService { get; set; } = default!;

    [Inject]
    private ILogger<BackupAndRestorePage> Logger { get; set; } = default!;

    private bool isTaskInProgress;
    private IBrowserFile? selectedFile;
    private Stream? fileStream;
    
    
    /// <summary>
    /// Filled in by the component reference capture during rendering, so it is only set once the
    /// page has rendered.
    /// </summary>
    private DownloadHidden? downloadHiddenControls { get; set; }

    private void OnBackupEntireSystemClicked(MouseEventArgs args)
    {
        isTaskInProgress = true;
        // The task is not awaited, so the handler returns at once and the event's automatic
        // re-render shows the progress bar while the backup runs.
        BackupSystemAsync().ConfigureAwait(false);
    }

    private async Task BackupSystemAsync()
    {
        try
        {
            using (var stream = await IdentityControl.BackupSystemAsync(CancellationToken.None))
            {
                // The download happens inside the using block so the backup stream stays open
                // until the download has consumed it.
                await downloadHiddenControls!.Download(stream, "system.ecmbackup");
            }
            ToastService.ShowSuccess($"System backup completed successfully.");
            
        }
        catch (Exception err)
        {
            ToastService.ShowWarning(err.Message ?? "");
            Logger.LogError(err, "Error backing up system");
        }
        finally
        {
            isTaskInProgress = false;
            // The click event's re-render happened long before this point, so a render is queued
            // explicitly through the renderer's dispatcher to hide the progress bar and enable the
            // buttons.
            _ = InvokeAsync(StateHasChanged);
        }
        
    }

    private void OnRestoreSystemFromBackupClicked(MouseEventArgs args)
    {
        // A restore needs a file chosen first through the InputFile, which sets fileStream in
        // HandleFileSelected.
        if (fileStream == null)
        {
            ToastService.ShowWarning("No backup file uploaded.");
            return;
        }

        isTaskInProgress = true;
        RestoreSystemAsync().ConfigureAwait(false);
    }


    private async Task RestoreSystemAsync()
    {
        // This check sits outside the try, so a throw here skips the toast and logging below.
        ArgumentNullException.ThrowIfNull(this.fileStream);
        try
        {
            await IdentityControl.RestoreFromBackupAsync(fileStream, CancellationToken.None);
            ToastService.ShowSuccess("System restored successfully");
        }
        catch (Exception err)
        {
            Logger.LogError(err, "Error restoring entire system");
            ToastService.ShowError(err.Message);
        }
        finally
        {
            // The stream is disposed and cleared after every attempt, whether it succeeded or
            // failed, so another restore means choosing the file again.
            if (fileStream != null)
            {
                await fileStream.DisposeAsync();
                fileStream = null;
            }
            isTaskInProgress = false;
            _ = InvokeAsync(StateHasChanged);
        }
    }

    private void HandleFileSelected(InputFileChangeEventArgs e)
    {
        selectedFile = e.File;
        try
        {
            // The size limit is set to the file's own size so the default read cap does not reject
            // large backups; if opening throws, fileStream keeps its previous value.
            fileStream = selectedFile.OpenReadStream(e.File.Size);
        }
        catch (Exception err)
        {
            ToastService.ShowWarning( err.Message ?? "");
            Logger.LogError(err, "Error uploading backup file");
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<h3>Backup and Restore</h3>\r\n\r\n");
        builder.OpenComponent<DownloadHidden>(1);
        // Stores the rendered DownloadHidden instance so BackupSystemAsync can call Download on
        // it.
        builder.AddComponentReferenceCapture(2, component => downloadHiddenControls = (DownloadHidden)component);
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\r\n\r\n");
        builder.OpenComponent<FluentProgress>(4);
        builder.AddComponentParameter(5, "Visible", isTaskInProgress);
        builder.CloseComponent();
        builder.AddMarkupContent(6, "\r\n");
        builder.OpenComponent<FluentLabel>(7);
        builder.AddComponentParameter(8, "Color", (Color?)Color.Warning);
        builder.AddAttribute(9, "ChildContent", (RenderFragment)(label =>
        {
            label.AddContent(10, "*Warning: Consider performing a system backup before a system restore");
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(11, "\r\n");
        builder.OpenComponent<FluentCard>(12);
        builder.AddComponentParameter(13, "Style", "height: fit-content");
        builder.AddAttribute(14, "ChildContent", (RenderFragment)(card =>
        {
            card.OpenComponent<FluentButton>(15);
            // Both buttons are disabled while any task runs, so a backup and a restore cannot
            // overlap.
            card.AddComponentParameter(16, "Disabled", isTaskInProgress);
            card.AddComponentParameter(17, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnBackupEntireSystemClicked));
            card.AddAttribute(18, "ChildContent", (RenderFragment)(button =>
            {
                button.AddContent(19, "Backup Entire System");
            }));
            card.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(20, "\r\n");
        builder.OpenComponent<FluentCard>(21);
        builder.AddComponentParameter(22, "Style", "height: fit-content");
        builder.AddAttribute(23, "ChildContent", (RenderFragment)(card =>
        {
            card.OpenComponent<InputFile>(24);
            card.AddComponentParameter(25, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, HandleFileSelected));
            card.CloseComponent();
            card.AddMarkupContent(26, "\r\n    ");
            card.OpenElement(27, "button");
            // For a plain element, a false bool makes Blazor leave the disabled attribute out
            // entirely.
            card.AddAttribute(28, "disabled", isTaskInProgress);
            card.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnRestoreSystemFromBackupClicked));
            card.AddContent(30, "Restore Entire System");
            card.CloseElement();
        }));
        builder.CloseComponent();
    }
}
