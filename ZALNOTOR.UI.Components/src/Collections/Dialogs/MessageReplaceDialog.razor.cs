/*
 * A dialog for replacing a design element's media with a newly picked image or video, which is
 * resized to the element's rectangle and uploaded. OnFileUploadedAsync writes the picked file to a
 * temporary file that is deleted when closed, stores that stream in Model, and builds five PNG
 * preview data URLs, one per resize mode. Model's OnModeChanged event chooses which preview to
 * show. SaveAsync validates, converts Model.NewFileStream with the chosen mode, picks a unique
 * name, renames the content if that name differs, uploads, and closes the dialog with the updated
 * Content.
 */
using ZALNOTOR.UI.Components.Components.Collections.Dialogs;
using ZenroRo.Core.Tools;
using Constants = ZenroRo.Core.Tools.Constants;
using ZenroRo.Drawing.Abstractions;
using ZenroRo.Elite.TotalClient.Abstractions.CommonV2;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;
using ZenroRo.Elite.TotalClient.Abstractions.PersistenceServicesV2;
using ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;

namespace ZALNOTOR.UI.Components.Components.Collections.Dialogs;


public partial class MessageReplaceDialog : ComponentBase, IDialogContentComponent<MessageDialogWrapper>, IDisposable
{


    [Inject]
    private IDesignCollectionEditorServiceV2 designCollectionEditorService { get; set; } = null!;

    [Inject]
    private IDrawingServiceV2 drawingService { get; set; } = null!;

    [Inject]
    private IMediaServiceV2 mediaService { get; set; } = null!;

    [Inject]
    private IImageFormatter imageFormatter { get; set; } = null!;

    [Inject]
    private IPersistenceService persistenceService { get; set; } = null!;


    [Parameter]
    public required MessageDialogWrapper Content { get; set; } = null!;

    [CascadingParameter]
    public FluentDialog Dialog { get; set; } = null!;

    [SupplyParameterFromForm]
    private MessageDialogMutable Model { get; set; } = null!;

    private EditContext editContext = null!;

    private ValidationMessageStore messageStore = null!;

    private FluentInputFile? myFileByStream;

    /// <summary>
    /// Owns the temporary upload file; because it is opened with DeleteOnClose, disposing it also
    /// removes the file from disk.
    /// </summary>
    private FileStream? tempFileStream;


    /// <summary>
    /// Set from the file input's upload progress, while conversionPercent is set from the media
    /// service callbacks during SaveAsync.
    /// </summary>
    private int? progressPercent = null;
    private int? conversionPercent = null;

    private string progressTitle = null!;

    protected override async Task OnInitializedAsync()
    {
        // Starts from the existing media stream in PreserveSize mode, so saving without picking a
        // new file reprocesses the current media.
        Model = new MessageDialogMutable
        {
            NewFileStream = Content.MediaStream,
            NewMode = ResizeType.PreserveSize,
        };

        // Subscribing here lets a mode change in the form switch the displayed preview.
        Model.OnModeChanged += Model_OnModeChanged;

        // The edit context wraps Model, and the message store is attached to it so
        // HandleValidationRequested can clear its messages.
        editContext = new(Model);
        editContext.OnValidationRequested += HandleValidationRequested;
        messageStore = new(editContext);

        await base.OnInitializedAsync();
    }

    private string preserveURL;
    private string stretchURL;
    private string fitURL;

    private string selectedURL;

    private void Model_OnModeChanged(ResizeType obj)
    {
        // None and unknown modes fall back to the preserve preview; every URL stays null until a
        // file has been picked.
        selectedURL = obj switch
        {
            ResizeType.Stretch => stretchURL,
            ResizeType.Fit => fitURL,
            ResizeType.PreserveSize => preserveURL,
            ResizeType.PreserveSizeAndCenter => centerURL,
            ResizeType.ScaleToFull => fillScreenURL,
            _ => preserveURL,
        };

        StateHasChanged();
    }


    private bool Saving;
    private string centerURL;
    private string fillScreenURL;

    private void HandleValidationRequested(object? sender, ValidationRequestedEventArgs e)
    {
        // Runs on every Validate call, so each validation starts without the messages stored
        // earlier.
        messageStore?.Clear();
    }


    /// <summary>
    /// Returns a comma-separated list of five image and four video extensions.
    /// </summary>
    private string GetValidExtensions() => ".png, .tga, .jpg, .gif, .bmp,.mp4, .mov, .avi, .wmv";

    private async Task SaveAsync()
    {



        // Validate raises OnValidationRequested and runs the form's validators; on failure nothing
        // is changed.
        var valid = editContext.Validate();
        if (!valid)
        {
            return;
        }
        Saving = true;


        // The record copy with the chosen mode is what CloseAsync later hands back to the caller.
        Content = Content with
        {
            Mode = Model.NewMode,
        };

        if (Model.NewFileStream != null)
        {
            // Trick to make a new copy of the stream, so it does not get messed up with
            Content = Content with
            {
                MediaStream = new MemoryStream()
            };
            // CopyTo leaves the source at its end, so rewinding it is required or the conversion
            // below would read no bytes.
            Model.NewFileStream.CopyTo(Content.MediaStream);
            Model.NewFileStream.Position = 0;
        }



        progressPercent = 0;
        progressTitle = string.Empty;

        Stream newMemStr = new MemoryStream();

        // Each mode calls the matching media service method with Content.ControlRect as the target
        // and gets back the converted stream and file name; the progress callbacks use InvokeAsync
        // so StateHasChanged runs on the renderer's dispatcher.
        switch (Model.NewMode)
        {
            case ResizeType.PreserveSize:
                (newMemStr, Model.NewFileName) = await mediaService.PreserveSizeMediaAsync(Model.NewFileStream!, Model.NewFileName, Model.NewContentType, Content.ControlRect, async x =>
                {
                    conversionPercent = x.Percent;
                    await InvokeAsync(StateHasChanged);

                }, default);
                break;

            case ResizeType.Stretch:
                (newMemStr, Model.NewFileName) = await mediaService.StretchToFitMediaAsync(Model.NewFileStream!, Model.NewFileName, Model.NewContentType, Content.ControlRect, async x =>
                {
                    conversionPercent = x.Percent;
                    await InvokeAsync(StateHasChanged);

                }, default);
                break;

            case ResizeType.Fit:
                (newMemStr, Model.NewFileName) = await mediaService.ScaleToFitMediaAsync(Model.NewFileStream!, Model.NewFileName, Model.NewContentType, Content.ControlRect, async x =>
                {
                    conversionPercent = x.Percent;
                    await InvokeAsync(StateHasChanged);

                }, default);
                break;

            case ResizeType.PreserveSizeAndCenter:
                (newMemStr, Model.NewFileName) = await mediaService.PreserveSizeCenterMediaAsync(Model.NewFileStream!, Model.NewFileName, Model.NewContentType, Content.ControlRect, async x =>
                {
                    conversionPercent = x.Percent;
                    await InvokeAsync(StateHasChanged);

                }, default);
                break;

            case ResizeType.ScaleToFull:
                (newMemStr, Model.NewFileName) = await mediaService.ScaleToFullMediaAsync(Model.NewFileStream!, Model.NewFileName, Model.NewContentType, Content.ControlRect, async x =>
                {
                    conversionPercent = x.Percent;
                    await InvokeAsync(StateHasChanged);

                }, default);
                break;

            case ResizeType.None:
            // None and any unlisted mode upload the bytes unchanged.
            default:
                // copy to Mem Stream
                Model.NewFileStream.CopyTo(newMemStr);
                break;
        }

        // If this is the temporary upload stream, closing it also deletes the temporary file.
        Model.NewFileStream.Close();

        // Rewinds the converted stream so the upload reads it from the start.
        newMemStr.Position = 0;

        IDesignCompositeKey newKey = Content.Key;


        // The name is made unique within the design collection before it is compared to the
        // current media path.
        Model.NewFileName = await designCollectionEditorService.GetUniqueFileNameAsync(Content.Key.DesignKey.DesignCollectionUUID, Model.NewFileName);

        // A changed name means the content is renamed first, and the upload then goes to the key
        // returned by the rename instead of the original key.
        if (Model.NewFileName != Content.Media.MediaPath)
        {

            //Rename Content

            (var newContentKey, _) = await designCollectionEditorService.RenameContentAsync(Content.Key, Content.Media.MediaPath, Model.NewFileName);
            newKey = newContentKey;


        }
        await designCollectionEditorService.UploadContentAsync(newKey, Model.NewFileName, newMemStr, default, Content.ControlRect);

        await Dialog.CloseAsync(Content);
    }

    private async Task CancelAsync()
    {
        await Dialog.CancelAsync();
    }

    public void Dispose()
    {
        // Releases a stream that was picked but never saved, which deletes its temporary file.
        tempFileStream?.Dispose();
        tempFileStream = null;
    }

    private async Task OnFileUploadedAsync(FluentInputFileEventArgs file)
    {
        progressPercent = file.ProgressPercent;
        progressTitle = file.ProgressTitle;


        // On an upload error the message replaces the progress title and the model keeps its
        // previous stream.
        if (file.ErrorMessage != null)
        {
            progressTitle = file.ErrorMessage;

            return;
        }

        // GetTempFileName creates an empty unique file, and the picked name is appended to its
        // path so the extension survives; for example "tmpA1.tmp" and "clip.mp4" give
        // "tmpA1.tmpclip.mp4" with extension ".mp4". The empty placeholder is deleted once the
        // real file exists.
        var tempPath = Path.GetTempFileName();
        var localFile = tempPath + Path.GetFileName(file.Name);

        // The FileStream is kept open as Model.NewFileStream until SaveAsync, a new pick or
        // Dispose closes it, and the file is deleted when it closes.
        tempFileStream?.Dispose();
        var fs = new FileStream(localFile, new FileStreamOptions
        {
            Mode = FileMode.Create,
            Access = FileAccess.ReadWrite,
            Options = FileOptions.DeleteOnClose,
        });
        tempFileStream = fs;
        File.Delete(tempPath);
        // The browser stream is copied in full and disposed, and the local copy is rewound so
        // later readers start at byte zero.
        await file.Stream.CopyToAsync(fs);
        await file.Stream.DisposeAsync();

        fs.Position = 0;





        Model.NewFileStream = fs;
        Model.NewFileName = file.Name;
        Model.NewContentType = file.ContentType;


        // Taken from the local path, which ends with the picked file's name, and passed to the
        // video thumbnail call.
        var extension = Path.GetExtension(localFile);



        // Previews are 230 pixels high with the control's aspect ratio; a 1920×1080 control gives
        // 1.777…, so the width is floor(408.9) = 408.
        double aspectRatio = (double)Content.ControlRect.Width / (double)Content.ControlRect.Height;
        var scaledRect = new RectDTO
        {
            Height = 230,
            Width = (int)Math.Floor(230 * aspectRatio)
        };

        Stream thumbnailStream;



        // Video content types are reduced to a thumbnail image first, while images are copied as
        // they are; both paths rewind the source and the copy.
        if (Constants.WebContent.Video.Contains(file.ContentType))
        {
            thumbnailStream = await mediaService.GetVideoThumbnail(Model.NewFileStream, extension, scaledRect, default);
            Model.NewFileStream.Position = 0;
            thumbnailStream.Position = 0;
        }
        else
        {
            thumbnailStream = new MemoryStream();

            Model.NewFileStream.CopyTo(thumbnailStream);
            Model.NewFileStream.Position = 0;
            thumbnailStream.Position = 0;
        }


        // Each resize method runs on the same thumbnail with a progress callback that does
        // nothing, and the result becomes a data URL; the thumbnail is rewound after each call
        // because every call reads it to the end.
        var (newMemStr, _) = await mediaService.PreserveSizeMediaAsync(thumbnailStream, Model.NewFileName, "image/png", scaledRect, x =>
        {
            return Task.CompletedTask;
        }, default);

        preserveURL = GetImageSrcBase64PNG(newMemStr);
        thumbnailStream.Position = 0;




        (newMemStr, _) = await mediaService.StretchToFitMediaAsync(thumbnailStream, Model.NewFileName, "image/png", scaledRect, x =>
        {
            return Task.CompletedTask;
        }, default);

        stretchURL = GetImageSrcBase64PNG(newMemStr);
        thumbnailStream.Position = 0;

        (newMemStr, _) = await mediaService.ScaleToFitMediaAsync(thumbnailStream, Model.NewFileName, "image/png", scaledRect, x =>
        {
            return Task.CompletedTask;
        }, default);


        fitURL = GetImageSrcBase64PNG(newMemStr);


        thumbnailStream.Position = 0;
        (newMemStr, _) = await mediaService.PreserveSizeCenterMediaAsync(thumbnailStream, Model.NewFileName, "image/png", scaledRect, x =>
        {
            return Task.CompletedTask;
        }, default);


        centerURL = GetImageSrcBase64PNG(newMemStr);


        thumbnailStream.Position = 0;
        (newMemStr, _) = await mediaService.ScaleToFullMediaAsync(thumbnailStream, Model.NewFileName, "image/png", scaledRect, x =>
        {
            return Task.CompletedTask;
        }, default);


        fillScreenURL = GetImageSrcBase64PNG(newMemStr);








        thumbnailStream.Position = 0;


        // Refreshes selectedURL for the current mode so a preview appears at once and the dialog
        // re-renders.
        Model_OnModeChanged(Model.NewMode);

        // Only the thumbnail and the last conversion result are closed here.
        thumbnailStream.Close();
        thumbnailStream.Dispose();

        newMemStr.Close();
        newMemStr.Dispose();
    }


    private void OnCompleted(IEnumerable<FluentInputFileEventArgs> files)
    {
        // Takes the final progress from the file input component, then shows the first file error,
        // if any, as the title.
        progressPercent = myFileByStream!.ProgressPercent;
        progressTitle = myFileByStream.ProgressTitle;


        if (files.Select(f => f.ErrorMessage).Any(m => m != null))
        {
            progressTitle = files.First(f => f.ErrorMessage != null).ErrorMessage!;
        }
    }

    private string GetImageSrcBase64PNG(Stream stream)
    {
        // The source is buffered into a MemoryStream, converted to PNG bytes by the image
        // formatter, and encoded as a base64 data URL; the source is rewound afterwards so the
        // caller can read it again.
        var memStr = new MemoryStream();
        stream.CopyTo(memStr);
        memStr.Position = 0;
        string base64 = Convert.ToBase64String(imageFormatter.ToPng(memStr));
        string imgSrc = "data:image/png;base64," + base64;


        stream.Position = 0;
        return imgSrc;
    }



}
