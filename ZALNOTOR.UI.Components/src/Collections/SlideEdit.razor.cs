/*
 * A Blazor component that loads one design-collection media item into a paint editor and writes
 * the edited result back to the collection. GetDataBackgroundAsync first moves the design key to
 * its latest content. It then resolves the media and builds the editor URL, ending in "json" when
 * a saved paint JSON alternative exists. BuildRenderTree shows a progress ring until that snapshot
 * exists, then the action buttons and the PaintComponent. On save, DoSaveAsync asks the editor for
 * its output, which arrives through the two byte-array callbacks, and fits it to the media's
 * client rect. It converts the result to TGA or JPG, renames the content if its extension differs,
 * and uploads the image and the paint JSON. Each service call returns a design key that the next
 * call must use.
 */
using ZALNOTOR.UI.Components;
using ZALNOTOR.UI.Components.Layout;
using ZenroRo.Core.Tools.Platforms;
using ZenroRo.Drawing.Abstractions;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;
using ZenroRo.FluentUI.Common;
using ZenroRo.Identity.Abstraction;
using ZenroRo.Web.Tools.Paint;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.FluentUI.AspNetCore.Components;
using Microsoft.JSInterop;
using System.ComponentModel.DataAnnotations;
using System.Net.Http.Json;
using Icons = Microsoft.FluentUI.AspNetCore.Components.Icons;

namespace ZALNOTOR.UI.Components.Components.Collections;
/// <summary>
/// The data type is SlideDetailDTO; a null snapshot from the base class means nothing has been
/// fetched yet.
/// </summary>
public class SlideEdit: DataFetcherComponent<SlideEdit.SlideDetailDTO>
{
    #region Razor Injection
    [Inject] private IJSRuntime JSRuntime { get; set; } = default!;
    /// <summary>
    /// This key also keys the PaintComponent in BuildRenderTree, so a different key recreates the
    /// editor.
    /// </summary>
    [Parameter] public required DesignCompositeKeyDTOV2 DesignCompositeKey { get; set; }
    /// <summary>
    /// Called with the fast-forwarded key; it must return media with a non-null MediaPath, or the
    /// fetch throws.
    /// </summary>
    [Parameter] public required Func<DesignCompositeKeyDTOV2, Task<MediaDTOV2>> GetMediaFunc { get; set; }
    /// <summary>
    /// When true, saves go out as ".jpg"; otherwise as ".tga".
    /// </summary>
    [Parameter] public bool ForceJPG { get; set; }
    #endregion


    #region DataFetcher logic

    [Inject] private IDesignCollectionEditorServiceV2 designCollectionEditorService { get; set; } = default!;
    [Inject] private IMediaServiceV2 mediaService { get; set; } = default!;
    [Inject] private IEliteNavigationService eliteNavigationService { get; set; } = default!;
    [Inject] private IDrawingServiceV2 drawingService { get; set; } = default!;
    [Inject] private IImageFormatter imageFormatter { get; set; } = default!;
    [Inject] private CEGlobalState CEGlobalState { get; set; } = default!;

    protected override async Task OnParametersSetAsync()
    {
        // Automatic refresh is switched off on every parameter set, before the base class handles
        // the parameters.
        await base.SetAutomaticRefreshAsync(false);
        await base.OnParametersSetAsync();
    }

    protected override Task<DataFetcherOptions> SetDataFetcherOptionsAsync(DataFetcherOptions options)
    {
        // With a null default, BuildRenderTree renders only the progress ring until the first
        // fetch returns.
        options.DefaultValue = null;  // this makes the template display eithe Loading 
        options.AutomaticRefreshEvents = [base.CreateRefreshEvent(designCollectionEditorService),base.CreateRefreshEvent(CEGlobalState)];
        return base.SetDataFetcherOptionsAsync(options);
    }

    protected override async Task<SlideDetailDTO?> GetDataBackgroundAsync(CancellationToken cancellationToken)
    {
        // Both UUID and hash must be non-blank; otherwise ArgumentException is thrown before any
        // service call.
        ArgumentException.ThrowIfNullOrWhiteSpace(this.DesignCompositeKey.DesignKey.DesignCollectionUUID);
        ArgumentException.ThrowIfNullOrWhiteSpace(this.DesignCompositeKey.DesignKey.DesignCollectionHash);

        // Fast-forwarding makes the media lookup and edit URL refer to the latest content, not the
        // hash passed in as a parameter.
        var fastfowarded = await designCollectionEditorService.FastForwardDesignKeyContentAsync(this.DesignCompositeKey.DesignKey, this.LifetimeCancellationToken);

        // The record copy keeps every other part of the composite key and swaps only DesignKey.
        var designControlMessageKeyForLatestHash = this.DesignCompositeKey with { DesignKey = fastfowarded.DesignKey };

        var inputMedia = await this.GetMediaFunc(designControlMessageKeyForLatestHash);
        ArgumentNullException.ThrowIfNull(inputMedia);
        ArgumentNullException.ThrowIfNull(inputMedia.MediaPath);
        // Test on the file path to see if theres an alternate image SlideJSON. This is not the best test for the media
        var altimages = await designCollectionEditorService.GetListContentAlternativesAsync(designControlMessageKeyForLatestHash, inputMedia.MediaPath, LifetimeCancellationToken);
        // If any alternative's content type contains "cepaint/json", ext is "json" and the editor
        // reopens the saved paint JSON. Otherwise ext is the media's own extension, so a first
        // edit starts from the raster image.
        var ext = altimages.Any(x => x.Contains(PaintJSON_ContentType)) ? json_ext_no_dot : mediaService.GetMediaExtension(inputMedia.MediaPath ?? string.Empty);

        string encodeKey = designCollectionEditorService.EncodeDesignKey(designControlMessageKeyForLatestHash);

        // The dot is added here, which is why json_ext_no_dot has none; for example, the
        // media-edit route for the UUID followed by ".json".
        var imageURL = $"{eliteNavigationService.GetDesignMediaEdit(encodeKey, inputMedia.MediaUUID!)}.{ext}";


        return new SlideDetailDTO(DesignKeyDTO: designControlMessageKeyForLatestHash,ext, imageURL: imageURL, inputMedia: inputMedia);
    }

    /// <summary>
    /// Holds the fast-forwarded key, the chosen extension, the editor URL and the media it was
    /// built from.
    /// </summary>
    public record SlideDetailDTO(DesignCompositeKeyDTOV2 DesignKeyDTO, string ext, string imageURL, MediaDTOV2 inputMedia);

    #endregion


    #region Paint event handlers 

    /// <summary>
    /// These two buffers are filled by PaintComponent through SaveDataAsync and SaveJsonDataAsync;
    /// DoSaveAsync reads them right after SaveEdited.
    /// </summary>
    private byte[]? savedpngbytes;
    private byte[]? savedjsonbytes;
    private const string PaintJSON_ContentType = "cepaint/json";
    /// <summary>
    /// Passed as the last argument of CropOrAndExandImage whenever the edited image size differs
    /// from the target rect.
    /// </summary>
    private const string Colorhex_expandingcanvis = "000000FF";
    /// <summary>
    /// Unlike json_ext_no_dot, this carries its dot because it is appended directly to a path whose
    /// extension was removed.
    /// </summary>
    private const string tga_ext_with_dot = ".tga";
    private const string json_ext_no_dot = "json";

    private Task SaveDataAsync(byte[] pngbytes)
    {
        this.savedpngbytes = pngbytes;
        return Task.CompletedTask;
    }
    private Task SaveJsonDataAsync(byte[] json)
    {
        this.savedjsonbytes = json;
        return Task.CompletedTask;
    }
    #endregion

    [Inject] private IDialogService DialogService { get; set; } = default!;

    /// <summary>
    /// Leaves through browser history only when the confirmation is not cancelled; nothing is
    /// uploaded.
    /// </summary>
    private async Task ExitWithoutSavingAsync()
    {
        var dialogReference = await this.DialogService.ShowConfirmationAsync("Your work will not be saved. Leave this page?", "Yes", "No");
        var result = await dialogReference.Result;

        if (false == result.Cancelled)
        {
            await this.JSRuntime.InvokeVoidAsync("history.back");
        }
    }


    [Inject] private NavigationManager NavigationManager { get; set; } = default!;
 /// <summary>
 /// Like ExitWithoutSavingAsync, it asks first, but it goes to the DesignLibraries area details for
 /// this collection UUID rather than back in history.
 /// </summary>
 private async Task ReturnToDesignDetailsAsync()
    {
        var dialogReference = await this.DialogService.ShowConfirmationAsync("Your work will not be saved. Leave this page?", "Yes", "No");
        var result = await dialogReference.Result;

        if (false == result.Cancelled)
        {
            var url = this.eliteNavigationService.GetAreaDetails("DesignLibraries", this.DesignCompositeKey.DesignKey.DesignCollectionUUID!);
            NavigationManager.NavigateTo(url,false,false);
        }
    }


    private PaintComponent? editor;

    /// <summary>
    /// Bound to the save button's Loading state; set when a save starts.
    /// </summary>
    private bool bIsSaving = false;

    #region Save Images
    [Inject] private ILogger<SlideEdit> Logger { get; set; } = default!;
    /// <summary>
    /// Does nothing until the editor reference has been captured by BuildRenderTree, which happens
    /// only once data has loaded.
    /// </summary>
    private async Task DoSaveAsync()
    {
        if (editor is not null)
        {
            bIsSaving = true;

            var model = base.GetDataSnapshot();

            ArgumentNullException.ThrowIfNull(model);
            ArgumentNullException.ThrowIfNull(model.inputMedia);
            ArgumentException.ThrowIfNullOrWhiteSpace(model.inputMedia?.MediaPath);


            // Clearing first means the null checks after SaveEdited fail when this save's
            // callbacks did not run, instead of reusing bytes from an earlier save.
            this.savedjsonbytes = null;
            this.savedpngbytes = null;
            // The callbacks must have delivered both PNG and JSON by the time this completes, or
            // the checks below throw.
            await this.editor.SaveEdited();
            ArgumentNullException.ThrowIfNull(this.savedjsonbytes);
            ArgumentNullException.ThrowIfNull(this.savedpngbytes);

            var target_rect = model.inputMedia.MediaClientRect;

            // Starts with only the current DesignKey; the rename and upload calls replace it with
            // the key they return.
            var designControlMessageKey = new DesignCompositeKeyDTOV2() { DesignKey = model.DesignKeyDTO.DesignKey };

            var targetpath = model.inputMedia.MediaPath;
            var originalpathname = model.inputMedia.MediaPath;


            var reso = this.drawingService.GetResolution(this.savedpngbytes);

            // For example, a 1920x1080 editor result against a 1280x720 rect is passed to
            // CropOrAndExandImage with 1280 and 720, and a warning is logged. Matching sizes skip
            // this step.
            if (reso.Width != target_rect.Width || reso.Height != target_rect.Height)
            {
                this.savedpngbytes = this.drawingService.CropOrAndExandImage(this.savedpngbytes, target_rect.Width, target_rect.Height, Colorhex_expandingcanvis)
                    ; //auto crop to suit
                this.Logger.LogWarning($"Automatically CropOrAndExandImage to Target. The image size is not the same as the target size Source {reso.Width}x{reso.Height} not equal Target of {target_rect.Width}x{target_rect.Height}");
            }


            if (ForceJPG == false)
            {


                using var mspng = new MemoryStream(this.savedpngbytes);
                using var tga_stream = this.imageFormatter.ToTGAStream(mspng);


                // rename if needed
                if (false == model.inputMedia.MediaExt.Equals(tga_ext_with_dot, StringComparison.OrdinalIgnoreCase))
                {
                    var innerfilename = Path.ChangeExtension(targetpath, null);

                    targetpath = innerfilename + tga_ext_with_dot;
                    var (key, resultcode) = await this.designCollectionEditorService.RenameContentAsync(model.DesignKeyDTO, originalpathname, targetpath, LifetimeCancellationToken);
                    designControlMessageKey = key;
                }
                // Uploads to targetpath, which is the renamed path if a rename happened, using the
                // latest key so the write lands on the content state the rename produced.
                designControlMessageKey = await this.designCollectionEditorService.UploadContentAsync(
               model.DesignKeyDTO with { DesignKey = designControlMessageKey.DesignKey },
               targetpath,
               tga_stream,
               LifetimeCancellationToken, null);



            }
            else
            {
                using var mspng = new MemoryStream(this.savedpngbytes);
                using var tga_stream = this.imageFormatter.ToJpgStream(mspng);

                // rename if needed
                if (false == model.inputMedia.MediaExt.Equals(".jpg", StringComparison.OrdinalIgnoreCase))
                {
                    var innerfilename = Path.ChangeExtension(targetpath, null);

                    targetpath = innerfilename + ".jpg";
                    var (key, resultcode) = await this.designCollectionEditorService.RenameContentAsync(model.DesignKeyDTO, originalpathname, targetpath, LifetimeCancellationToken);
                    designControlMessageKey = key;
                }
                designControlMessageKey = await this.designCollectionEditorService.UploadContentAsync(
               model.DesignKeyDTO with { DesignKey = designControlMessageKey.DesignKey },
               targetpath,
               tga_stream,
               LifetimeCancellationToken, null);
            }
            

            // The JSON is stored as an alternative of the final image path under the content type
            // GetDataBackgroundAsync checks, so the next edit reopens the JSON.
            using (var msjson = new MemoryStream(this.savedjsonbytes))
            {
                designControlMessageKey = await this.designCollectionEditorService.UploadContentAlternativesAsync(
                   model.DesignKeyDTO with { DesignKey = designControlMessageKey.DesignKey },
                   targetpath,

                   // we write this always becasue its lossless to write back to the slidejson editor anyway
                   [(msjson, PaintJSON_ContentType)],
                   LifetimeCancellationToken);
            }

            // Only reached after all uploads finish; an exception above leaves the user on the
            // page.
            await this.JSRuntime.InvokeVoidAsync("history.back");
        }

    }
    #endregion Save Callback

    #region Rendering
    /// <summary>
    /// The sequence numbers are fixed per call site so Blazor's diff can match frames between
    /// renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var model = base.GetDataSnapshot();
        if (model is null)
        {
            // Shown while the fetch has produced no snapshot, per the null DefaultValue set in
            // SetDataFetcherOptionsAsync.
            builder.OpenComponent<FluentProgressRing>(0);
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<FluentLabel>(1);
        builder.AddComponentParameter(2, nameof(FluentLabel.Typo), Typography.PageTitle);
        builder.AddAttribute(3, nameof(FluentLabel.ChildContent), (RenderFragment)(label =>
        {
            label.AddContent(4, model.inputMedia.MediaPath);
        }));
        builder.CloseComponent();

        builder.OpenComponent<FluentButton>(5);
        builder.AddComponentParameter(6, nameof(FluentButton.IconStart), (Icon)new Icons.Regular.Size20.Save());
        builder.AddComponentParameter(7, nameof(FluentButton.OnClick), EventCallback.Factory.Create<MouseEventArgs>(this, DoSaveAsync));
        // Shows a spinner on the button while bIsSaving is true.
        builder.AddComponentParameter(8, nameof(FluentButton.Loading), bIsSaving);
        builder.AddAttribute(9, nameof(FluentButton.ChildContent), (RenderFragment)(button =>
        {
            button.AddContent(10, "Save Changes and Exit");
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(11, "\r\n    ");

        builder.OpenComponent<FluentButton>(12);
        builder.AddComponentParameter(13, nameof(FluentButton.IconStart), (Icon)new Icons.Regular.Size20.ArrowExit());
        builder.AddComponentParameter(14, nameof(FluentButton.OnClick), EventCallback.Factory.Create<MouseEventArgs>(this, ExitWithoutSavingAsync));
        builder.AddAttribute(15, nameof(FluentButton.ChildContent), (RenderFragment)(button =>
        {
            button.AddContent(16, "Exit Without Saving");
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(17, "\r\n    ");

        builder.OpenComponent<FluentButton>(18);
        builder.AddComponentParameter(19, nameof(FluentButton.IconStart), (Icon)new Icons.Regular.Size20.ArrowHookUpLeft());
        builder.AddComponentParameter(20, nameof(FluentButton.OnClick), EventCallback.Factory.Create<MouseEventArgs>(this, ReturnToDesignDetailsAsync));
        builder.AddAttribute(21, nameof(FluentButton.ChildContent), (RenderFragment)(button =>
        {
            button.AddContent(22, "Return to Design Details");
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(23, "\r\n    ");

        builder.OpenComponent<FluentMessageBar>(24);
        builder.AddComponentParameter(25, nameof(FluentMessageBar.Intent), (MessageIntent?)MessageIntent.Info);
        builder.AddAttribute(26, nameof(FluentMessageBar.ChildContent), (RenderFragment)(message =>
        {
            message.AddContent(27, "Image will be automatically cropped down to ");
            // These are the same width and height DoSaveAsync uses as the crop-or-expand target.
            message.AddContent(28, model.inputMedia.MediaClientRect.Width);
            message.AddContent(29, " x ");
            message.AddContent(30, model.inputMedia.MediaClientRect.Height);
            message.AddContent(31, " when published");
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(32, "<br>\r\n    ");

        builder.OpenComponent<PaintComponent>(33);
        // The parameter names are passed as strings, so they must match PaintComponent's parameter
        // names exactly.
        builder.AddComponentParameter(34, "OnSaveImage", EventCallback.Factory.Create<byte[]>(this, SaveDataAsync));
        builder.AddComponentParameter(35, "OnSaveJSON", EventCallback.Factory.Create<byte[]>(this, SaveJsonDataAsync));
        builder.AddComponentParameter(36, "imageURL", model.imageURL);
        // Keying on DesignCompositeKey makes Blazor discard and rebuild the PaintComponent when
        // the key changes instead of reusing its state.
        builder.SetKey(DesignCompositeKey);
        // The captured reference is what DoSaveAsync calls SaveEdited on.
        builder.AddComponentReferenceCapture(37, value => editor = (PaintComponent)value);
        builder.CloseComponent();
    }
    #endregion
}
