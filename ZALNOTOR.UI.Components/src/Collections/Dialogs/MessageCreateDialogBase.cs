/*
 * Provides a base dialog that creates a message from either an uploaded media file or a
 * solid-color placeholder, and closes with the updated content. Initialization builds the form
 * model from the caller's media stream, then hooks up mode changes and validation. Each upload is
 * spooled to a temporary file, and a PNG preview is rendered for each of five resize modes, so
 * changing the mode only swaps the preview. Saving validates first. It then either uploads a
 * generated color image or hands off to derived classes, which can call PrepareContentStreamAsync
 * to resize the media, classify it and get a unique file name.
 */
using ZenroRo.Drawing.Abstractions;
using ZenroRo.Elite.TotalClient.Abstractions.CommonV2;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;
using ZenroRo.Elite.TotalClient.Abstractions.PersistenceServicesV2;
using ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;
using ZenroRo.Identity.Abstraction;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.FluentUI.AspNetCore.Components;
using System.ComponentModel.DataAnnotations;
// ReSharper disable InconsistentNaming

namespace ZALNOTOR.UI.Components.Components.Collections.Dialogs;


public abstract class MessageCreateDialogBase : ComponentBase, IDialogContentComponent<MessageDialogWrapper>, IDisposable
{
    [Inject]
    protected IDesignCollectionEditorServiceV2 designCollectionEditorService { get; set; } = default!;

    [Inject]
    protected IDrawingServiceV2 drawingService { get; set; } = default!;

    [Inject]
    protected IMediaServiceV2 mediaService { get; set; } = default!;

    [Inject]
    protected IImageFormatter imageFormatter { get; set; } = default!;

    [Inject]
    protected IPersistenceService persistenceService { get; set; } = default!;

    [Parameter]
    public required MessageDialogWrapper Content { get; set; }

    [CascadingParameter]
    protected FluentDialog Dialog { get; set; } = default!;

    [SupplyParameterFromForm]
    protected MessageDialogMutable Model { get; set; } = default!;

    protected Microsoft.AspNetCore.Components.Forms.EditContext editContext = default!;
    protected ValidationMessageStore messageStore = default!;

    protected FluentInputFile myFileByStream = default!;
    protected int? progressPercent;
    protected string progressTitle = default!;
    protected List<(string Name, string ErrorMessage)> errorMessages = [];
    protected string? fileErrorMessages;

    protected string? preserveURL;
    protected string? stretchURL;
    protected string? fitURL;
    protected string? selectedURL;
    protected bool usePlaceholder = false;
    protected int conversionPercent = 0;
    protected string placeholderColor = CEColors.Black;
    protected float placeholderAlphaHex = 1.0f;
    private string? centerURL;
    private string? fillScreenURL;
    private FileStream? tempFileStream;

    protected override async Task OnInitializedAsync()
    {
        // The model is always rebuilt here, replacing any form-supplied value. It starts in Fit
        // mode and reuses the stream passed in through Content, so saving can proceed before a new
        // file is uploaded.
        Model = new MessageDialogMutable
        {
            NewFileStream = Content.MediaStream,
            NewMode = ResizeType.Fit,
        };
        // Mode changes swap the visible preview through Model_OnModeChanged.
        Model.OnModeChanged += Model_OnModeChanged;
        
        editContext = new EditContext(Model);
        // Validation requests clear the message store first, so messages from an earlier attempt
        // do not linger.
        editContext.OnValidationRequested += HandleValidationRequested;
        messageStore = new ValidationMessageStore(editContext);

        await base.OnInitializedAsync();
    }

    protected void Model_OnModeChanged(ResizeType obj)
    {
        // Picks one of the cached preview data URLs. None and any unlisted mode fall back to the
        // preserved-size preview. Every URL stays null until a file has been uploaded.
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
    protected void HandleValidationRequested(object? sender, ValidationRequestedEventArgs e)
        => messageStore?.Clear();

    /// <summary>
    /// The accepted extensions, returned as one comma-separated string.
    /// </summary>
    protected string GetValidExtensions()
    {
        return ".png, .tga, .jpg, .gif, .bmp, .mp4, .mov, .avi, .wmv"; 
    }

    /// <summary>
    /// Becomes true only after validation passes, just before the save work starts.
    /// </summary>
    protected bool Saving = false;
    protected async Task SaveAsync()
    {
        // A failed validation returns at once and leaves Saving false.
        if (!editContext.Validate())
        {
            return;
        }

        Saving = true;
        if (usePlaceholder)
        {
            await SaveWithoutContent();
        }
        else
        {
            await SaveWithContent();
        }
    }

    protected virtual async Task SaveWithoutContent()
    {
        // Builds an image of the control's exact size. The leading '#' is stripped from the color,
        // and the alpha value defaults to 1.0.
        byte[] colorImageArray = drawingService.CreateColorOrTransparentImage(Content.ControlRect.Width, Content.ControlRect.Height, placeholderColor.TrimStart('#'), placeholderAlphaHex);
        MemoryStream colorImageStream = new(colorImageArray);

        // The message is created first so its key can address the upload. Content carries the new
        // key so the caller receives it when the dialog closes.
        var newKey = await AppendMessageWithoutContent();
        Content = Content with { Key = newKey };
        await designCollectionEditorService.UploadContentAsync(newKey, Model.NewFileName, colorImageStream, CancellationToken.None, null);
        await Dialog.CloseAsync(Content);
    }

    /// <summary>
    /// Derived classes decide how a message with real media is created and saved.
    /// </summary>
    protected abstract Task SaveWithContent();
    protected abstract Task<IDesignControlMessageCompositeKey> AppendMessageWithContent(DisplayElementTypes? selectedMediaType);
    protected abstract Task<IDesignControlMessageCompositeKey> AppendMessageWithoutContent();

    protected async Task<(DisplayElementTypes, Stream)> PrepareContentStreamAsync()
    {
        // Records the chosen mode on Content. When a source stream exists, it is copied into a
        // fresh MemoryStream held by Content, and the source is rewound so the resize call below
        // reads it from the start.
        Content = Content with { Mode = Model.NewMode };
        if (Model.NewFileStream != null)
        {
            Content = Content with { MediaStream = new MemoryStream() };
            Model.NewFileStream.CopyTo(Content.MediaStream);
            Model.NewFileStream.Position = 0;
        }

        // Content types that start with "video" or end with "gif" count as video. For example,
        // "image/gif" gives Video and "image/png" gives Image.
        DisplayElementTypes mediaType = (Model.NewContentType.StartsWith("video") || Model.NewContentType.EndsWith("gif")) ? DisplayElementTypes.Video : DisplayElementTypes.Image;

        Stream resultStream = new MemoryStream();
        // Each resize mode calls its matching media service method, which returns a new stream and
        // file name and reports progress through UpdateProgressAsync.
        switch (Model.NewMode)
        {
            case ResizeType.ScaleToFull:
                (resultStream, Model.NewFileName) = await mediaService.ScaleToFullMediaAsync(Model.NewFileStream!, Model.NewFileName!, Model.NewContentType!, Content.ControlRect, UpdateProgressAsync, CancellationToken.None);
                break;
            case ResizeType.Stretch:
                (resultStream, Model.NewFileName) = await mediaService.StretchToFitMediaAsync(Model.NewFileStream!, Model.NewFileName!, Model.NewContentType!, Content.ControlRect, UpdateProgressAsync, CancellationToken.None);
                break;
            case ResizeType.Fit:
                (resultStream, Model.NewFileName) = await mediaService.ScaleToFitMediaAsync(Model.NewFileStream!, Model.NewFileName!, Model.NewContentType!, Content.ControlRect, UpdateProgressAsync, CancellationToken.None);
                break;
            case ResizeType.PreserveSizeAndCenter:
                (resultStream, Model.NewFileName) = await mediaService.PreserveSizeCenterMediaAsync(Model.NewFileStream!, Model.NewFileName!, Model.NewContentType!, Content.ControlRect, UpdateProgressAsync, CancellationToken.None);
                break;
            case ResizeType.PreserveSize:
                (resultStream, Model.NewFileName) = await mediaService.PreserveSizeMediaAsync(Model.NewFileStream!, Model.NewFileName!, Model.NewContentType!, Content.ControlRect, UpdateProgressAsync, CancellationToken.None);
                break;
            // None, and any other value, copies the media unchanged.
            case ResizeType.None:
            default:
                Model.NewFileStream!.CopyTo(resultStream);
                break;
        }
        // The result is rewound for the caller. Closing the source deletes an uploaded temp file,
        // because it was opened with DeleteOnClose.
        resultStream.Position = 0;
        Model.NewFileStream?.Close();

        // The composite key is cast to reach the collection UUID, and the file name is made unique
        // within that collection.
        string uniqueFileName = await designCollectionEditorService.GetUniqueFileNameAsync(((DesignCompositeKeyDTOV2)Content.DesignControlCompositeKey).DesignKey.DesignCollectionUUID, Model.NewFileName, CancellationToken.None);
        Model.NewFileName = uniqueFileName;

        return (mediaType, resultStream);
    }

    /// <summary>
    /// Progress callbacks may run outside the component's synchronization context, so re-rendering
    /// goes through InvokeAsync.
    /// </summary>
    private async Task UpdateProgressAsync(UploadProgressEventArgs progress)
    {
        conversionPercent = progress.Percent;
        await InvokeAsync(StateHasChanged);
    }

    protected async Task CancelAsync() => await Dialog.CancelAsync();

    public void Dispose()
    {
        // Disposing the temp stream also removes its file, because of DeleteOnClose.
        tempFileStream?.Dispose();
    }

    protected async Task OnFileUploadedAsync(FluentInputFileEventArgs file)
    {
        progressPercent = file.ProgressPercent;
        progressTitle = file.ProgressTitle!;

        // GetTempFileName creates an empty file. That file is deleted and its path used as a
        // prefix with the upload's name appended, e.g. "tmp1.tmp" plus "clip.mp4" gives
        // "tmp1.tmpclip.mp4".
        string tempBasePath = Path.GetTempFileName();
        File.Delete(tempBasePath);
        string tempFilePath = tempBasePath + Path.GetFileName(file.Name);
        // Only the latest upload keeps a temp file. The previous stream is disposed before the new
        // one opens.
        tempFileStream?.Dispose();
        FileStream fs = new FileStream(tempFilePath, new FileStreamOptions { Mode = FileMode.Create, Access = FileAccess.ReadWrite, Options = FileOptions.DeleteOnClose });
        tempFileStream = fs;

        await file.Stream!.CopyToAsync(fs);

        await file.Stream!.DisposeAsync();

        // Rewound so later reads start at the first byte.
        fs.Position = 0;
        Model.NewFileStream = fs;
        Model.NewFileName = file.Name;
        Model.NewContentType = file.ContentType;


        // Previews are 230 pixels high, with a width that follows the control's aspect ratio. For
        // a 1920x1080 control the ratio is about 1.778, and 230 times that is 408.9, which floors
        // to 408.
        double aspectRatio = (double)Content.ControlRect.Width / Content.ControlRect.Height;
        RectDTO scaledRect = new RectDTO()
        {
            Height = 230,
            Width = (int)Math.Floor(230 * aspectRatio)
        };

        string extension = Path.GetExtension(Model.NewFileName);
        Stream thumbnailStream;
        // A video contributes one thumbnail frame from the media service, while an image is copied
        // whole into memory. Either way the upload stream is rewound afterwards.
        if (file.ContentType.StartsWith("video"))
        {
            thumbnailStream = await mediaService.GetVideoThumbnail(Model.NewFileStream, extension, scaledRect, CancellationToken.None);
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

        // All five previews render from the same thumbnail as PNG, with no progress reporting. The
        // thumbnail is rewound before each call because every call reads it to the end.
        var tempStream = await mediaService.PreserveSizeMediaAsync(thumbnailStream, Model.NewFileName, "image/png", scaledRect, _ => Task.CompletedTask, CancellationToken.None);
        preserveURL = GetImageSrcBase64PNG(tempStream.Item1);
        

        thumbnailStream.Position = 0;
        tempStream = await mediaService.StretchToFitMediaAsync(thumbnailStream, Model.NewFileName, "image/png", scaledRect, _ => Task.CompletedTask, CancellationToken.None);
        stretchURL = GetImageSrcBase64PNG(tempStream.Item1);

        thumbnailStream.Position = 0;
        tempStream = await mediaService.ScaleToFitMediaAsync(thumbnailStream, Model.NewFileName, "image/png", scaledRect, _ => Task.CompletedTask, CancellationToken.None);
        fitURL = GetImageSrcBase64PNG(tempStream.Item1);

        thumbnailStream.Position = 0;
        tempStream = await mediaService.PreserveSizeCenterMediaAsync(thumbnailStream, Model.NewFileName, "image/png", scaledRect, _ => Task.CompletedTask, CancellationToken.None);
        centerURL = GetImageSrcBase64PNG(tempStream.Item1);

        thumbnailStream.Position = 0;
        tempStream = await mediaService.ScaleToFullMediaAsync(thumbnailStream, Model.NewFileName, "image/png", scaledRect, _ => Task.CompletedTask, CancellationToken.None);
        fillScreenURL = GetImageSrcBase64PNG(tempStream.Item1);

        thumbnailStream.Position = 0;

        // Refreshes the selected preview for the current mode and re-renders.
        Model_OnModeChanged(Model.NewMode);
        thumbnailStream.Close();
        thumbnailStream.Dispose();

        // Releases the last preview result stream.
        tempStream.Item1.Close();
        tempStream.Item1.Dispose();
    }

    /// <summary>
    /// Gathers per-file error messages from the input. If any file failed, the model's stream is
    /// cleared so a save does not use the failed upload.
    /// </summary>
    protected void OnCompleted(IEnumerable<FluentInputFileEventArgs> files)
    {
        errorMessages = [];
        foreach (var file in files)
        {
            if (!string.IsNullOrEmpty(file.ErrorMessage))
            {
                errorMessages.Add((file.Name, file.ErrorMessage));
            }
        }

        if (errorMessages.Count() > 0)
        {
            Model.NewFileStream = null;
        }

        // Copies the input component's final progress state for display.
        progressPercent = myFileByStream.ProgressPercent;
        progressTitle = myFileByStream.ProgressTitle;
    }

    /// <summary>
    /// Copies the stream so the PNG conversion works on its own buffer. The input is then rewound,
    /// so it must be seekable, and the result is a data URL that can be used directly as an image
    /// source.
    /// </summary>
    protected string GetImageSrcBase64PNG(Stream stream)
    {
        var tempMemory = new MemoryStream();
        stream.CopyTo(tempMemory);
        tempMemory.Position = 0;
        var thumbnailSrc = Convert.ToBase64String(imageFormatter.ToPng(tempMemory));
        var result = "data:image/png;base64," + thumbnailSrc;
        stream.Position = 0;
        return result;
    }
}
