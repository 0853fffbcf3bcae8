/*
 * Imports one or more .zip files as design collections. Clicking the button opens the dialog of a
 * hidden FluentInputFile, which saves each chosen file to a temporary folder. Upload progress is
 * pushed to the parent through the two-way progressPercent and progressTitle parameters and
 * OnProgressChange. When all files have arrived, OnCompleted imports them one after another
 * through CreateDesignCollectionFromZipAsync. It reports per-file progress, keeps going after a
 * failed file, and deletes each temp file before calling OnComplete.
 */
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2;
using ZenroRo.Elite.TotalClient.Abstractions.NotificationV2;
using ZenroRo.FluentUI.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.FluentUI.AspNetCore.Components;

namespace ZALNOTOR.UI.Components.Components.Collections;

public class UploadCollectionsButton : ComponentBase
{
    private FluentInputFile myFileUploader = default!;

    [Inject]
    private IToastService ToastService { get; set; } = null!;

    [Inject]
    private ILogger<UploadCollectionsButton> Logger { get; set; } = null!;

    [Inject]
    private INotificationServiceV2 notifications { get; set; } = default!;

    [Inject]
    private IDesignCollectionServiceV2 CollectionService { get; set; } = default!;

    [Parameter]
    public int? progressPercent { get; set; }
    [Parameter]
    public string? progressTitle { get; set; }
    [Parameter]
    public EventCallback<int?> progressPercentChanged { get; set; }
    [Parameter]
    public EventCallback<string?> progressTitleChanged { get; set; }
    [Parameter]
    public EventCallback OnComplete { get; set; }

    [Parameter]
    public EventCallback<int> OnProgressChange { get; set; }


    [Parameter]
    public EventCallback OnInputFileChange { get; set; }


    private async Task OnCompleted(IEnumerable<FluentInputFileEventArgs> files)
    {
        var fileArr = files.ToArray();

        progressPercent = myFileUploader.ProgressPercent;
        if (progressPercentChanged.HasDelegate) await progressPercentChanged.InvokeAsync(progressPercent);

        progressTitle = myFileUploader.ProgressTitle;
        if (progressTitleChanged.HasDelegate) await progressTitleChanged.InvokeAsync(progressTitle);

        // Math.Max keeps the divisor at least 1. With no files the loop does not run, and progress
        // goes straight to 100.
        var total = Math.Max(fileArr.Length, 1);
        progressPercent = 0;
        if (progressPercentChanged.HasDelegate) await progressPercentChanged.InvokeAsync(progressPercent);

        foreach (var (file, i) in fileArr.Select((file, i) => (file, i)))
        {
            progressTitle = $"Importing {file.Name} ({i + 1}/{total}) - Please stay on page until import is complete.";
            if (progressTitleChanged.HasDelegate) await progressTitleChanged.InvokeAsync(progressTitle);

            // Queued without awaiting so the "Importing" title can render before the long import
            // call starts.
            _ = InvokeAsync(StateHasChanged);
            try
            {
                // A file with no local copy is sent to the catch below, so it is reported like any
                // other failed import.
                if (file.LocalFile == null)
                    throw new InvalidOperationException("File is null");
                await UploadCollectionAsync(file.LocalFile.FullName, file.Name);
            }
            catch (Exception ex)
            {
                // The failure is logged, toasted and pushed as a notification. It is then
                // swallowed so the remaining files still import.
                Logger.LogError(ex, "Failed to upload {fileName}", file.Name);
                ToastService.ShowError("Failed to upload " + file.Name);
                notifications.PushNotificationAsync("Failed to upload " + file.Name, MessageTypes.Error, CancellationToken.None);
            }
            finally
            {
                // Integer division. With 3 files, progress goes 33, 66, then 100 after each file,
                // whether it succeeded or failed.
                progressPercent = (i + 1) * 100 / total;
                if (progressPercentChanged.HasDelegate) await progressPercentChanged.InvokeAsync(progressPercent);
                // The temp file is deleted whether or not the import succeeded.
                file.LocalFile?.Delete();
            }
        }
        progressTitle = "File import is complete.";
        if (progressTitleChanged.HasDelegate) await progressTitleChanged.InvokeAsync(progressTitle);
        progressPercent = 100;
        if (progressPercentChanged.HasDelegate) await progressPercentChanged.InvokeAsync(progressPercent);
        _ = InvokeAsync(StateHasChanged);

        if (OnComplete.HasDelegate)
        {
            OnComplete.InvokeAsync();
        }
    }


    private async Task UploadCollectionAsync(string filePath, string name)
    {
        using var stream = new FileStream(filePath, FileMode.Open);

        // The collection takes its name from the uploaded file name without extension, so
        // "Spring.zip" becomes "Spring".
        var collectionName = Path.GetFileNameWithoutExtension(name);

        await CollectionService.CreateDesignCollectionFromZipAsync(
            ZIPStream: stream,
            ZIPName: collectionName,
            updateaction: _ => { },
            cancellationToken: default);
    }

    private async Task OnButtonClicked()
    {
        // Returns once the browser dialog call finishes. The upload itself reports through the
        // OnProgressChange and OnCompleted callbacks registered below.
        await myFileUploader?.ShowFilesDialogAsync()!;

        if (OnProgressChange.HasDelegate)
        {
            // Called without a value, so the parent gets the default int rather than a real
            // percentage.
            OnProgressChange.InvokeAsync();
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FluentSecureButton>(0);
        builder.AddComponentParameter(1, "Policy", "Content Management Locally");
        builder.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnButtonClicked));
        builder.AddComponentParameter(3, "IconStart", new Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size16.DocumentArrowUp());
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(content => content.AddContent(5, "Import from file")));
        builder.CloseComponent();

        builder.OpenComponent<FluentInputFile>(7);
        builder.AddComponentParameter(8, "DragDropZoneVisible", false);
        // SaveToTemporaryFolder gives each file a LocalFile on disk, which OnCompleted opens and
        // then deletes.
        builder.AddComponentParameter(9, "Mode", InputFileMode.SaveToTemporaryFolder);
        builder.AddComponentParameter(10, "Multiple", true);
        builder.AddComponentParameter(11, "MaximumFileCount", 100);
        // 1000 × 1024 × 1024 = 1,048,576,000 bytes per file.
        builder.AddComponentParameter(12, "MaximumFileSize", 1000L * 1024 * 1024);
        builder.AddComponentParameter(13, "Accept", ".zip");
        builder.AddComponentParameter(14, "BufferSize", 100u * 1024);
        // Forwards each transfer progress report to both bound parameters and to OnProgressChange,
        // without awaiting them.
        builder.AddComponentParameter(15, "OnProgressChange", EventCallback.Factory.Create<FluentInputFileEventArgs>(this, e =>
        {
            progressPercent = e.ProgressPercent;
            progressTitle = e.ProgressTitle;
            if (progressPercentChanged.HasDelegate)
            {
                progressPercentChanged.InvokeAsync(progressPercent);
            }
            if (progressTitleChanged.HasDelegate)
            {
                progressTitleChanged.InvokeAsync(progressTitle);
            }
            if (OnProgressChange.HasDelegate)
            {
                OnProgressChange.InvokeAsync(e.ProgressPercent);
            }
        }));
        builder.AddComponentParameter(16, "OnCompleted", EventCallback.Factory.Create<IEnumerable<FluentInputFileEventArgs>>(this, OnCompleted));
        // OnCompleted and OnButtonClicked read myFileUploader, which is set here on the first
        // render.
        builder.AddComponentReferenceCapture(17, value => myFileUploader = (FluentInputFile)value);
        builder.CloseComponent();
    }
}
