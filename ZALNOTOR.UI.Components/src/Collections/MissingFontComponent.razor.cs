/*
 * Shows the font families that a design collection lacks and lets the user upload a .ttf file for
 * them. OnParametersSetAsync resolves the design key from DesignCollectionUUID and loads the
 * missing font list. BuildRenderTree renders nothing until that list has entries. The file input
 * streams the chosen file into a temp file, then passes it with the same key to
 * UploadContentAsync. Progress and error text from the input are kept in two fields that the
 * message bar shows. The list is only reloaded when parameters are set again, so an upload does
 * not shrink it.
 */
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;
using ZenroRo.Elite.TotalClient.Abstractions.PersistenceServicesV2;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;
using Microsoft.FluentUI.AspNetCore.Components;
using ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;
using ZenroRo.Elite.TotalClient.Abstractions.NotificationV2;

namespace ZALNOTOR.UI.Components.Components.Collections;

public class MissingFontComponent : ComponentBase
{
    [Parameter]
    public required string DesignCollectionUUID { get; set; }
    private string[] MissingFonts { get; set; } = [];

    [Inject]
    private IDesignCollectionEditorServiceV2 designCollectionEditorServiceV2 { get; set; } = default!;

    [Inject]
    private IPersistenceService persistenceService { get; set; } = default!;

    private string GetValidExtensions() => ".ttf";

    private FluentInputFile? myFileByStream = default!;
    private int? progressPercent = null;
    private string? progressTitle = null;
    /// <summary>
    /// Set in OnParametersSetAsync and reused by OnFileUploadedAsync, so an upload always targets
    /// the key resolved for the current DesignCollectionUUID.
    /// </summary>
    private IDesignCompositeKey key = default!;

    protected override async Task OnParametersSetAsync()
    {
        // The key has to be resolved first because GetMissingFontFamiliesAsync takes the resolved
        // key rather than the raw UUID.
        key = await designCollectionEditorServiceV2.FastForwardDesignKeyContentAsync<DesignCompositeKeyDTOV2>(new DesignCompositeKeyDTOV2 { DesignKey = new DesignKeyDTO(DesignCollectionUUID, "") });

        var r = await designCollectionEditorServiceV2.GetMissingFontFamiliesAsync(key);
        MissingFonts = r.ToArray();

        await base.OnParametersSetAsync();
    }

    private async Task OnFileUploadedAsync(FluentInputFileEventArgs file)
    {
        progressPercent = file.ProgressPercent;
        progressTitle = file.ProgressTitle;
        if (file.ErrorMessage != null)
        {
            progressTitle = file.ErrorMessage;
            return;
        }
        // The file is copied to local disk in full before the upload, rather than passing the
        // browser stream straight to the service.
        var path = Path.GetTempFileName() + Path.GetFileName(file.Name);
        var fileName = file.Name;
        await using var fs = new FileStream(path, FileMode.Create);
        await file.Stream.CopyToAsync(fs);
        await file.Stream.DisposeAsync();
        // CopyToAsync leaves the position at the end of the file, so without rewinding
        // UploadContentAsync would read zero bytes.
        fs.Position = 0;
        await designCollectionEditorServiceV2.UploadContentAsync(key, fileName, fs, CancellationToken.None);
    }


    private void OnCompleted(IEnumerable<FluentInputFileEventArgs> files)
    {
        // The reference is captured during render, and the input is only rendered when fonts are
        // missing, so it is set before any upload can complete.
        progressPercent = myFileByStream!.ProgressPercent;
        progressTitle = myFileByStream!.ProgressTitle;
        if (files.Select(f => f.ErrorMessage).Any(message => message != null))
        {
            // Only the first error is shown, even if several files report one.
            progressTitle = files.First(f => f.ErrorMessage != null).ErrorMessage;
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (!MissingFonts.Any())
            return;

        builder.OpenComponent<FluentMessageBar>(0);
        builder.AddComponentParameter(1, "Title", "Missing the following font files:");
        builder.AddComponentParameter(2, "Intent", MessageIntent.Error);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(bar =>
        {
            bar.OpenComponent<FluentStack>(4);
            bar.AddComponentParameter(5, "Orientation", Orientation.Horizontal);
            bar.AddAttribute(6, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenElement(7, "ul");
                stack.AddAttribute(8, "style", "margin-bottom: 0;padding-left: 1rem;");
                // Every list item reuses sequence numbers 9 and 10, as Blazor expects in loops,
                // since sequence numbers mark source positions rather than items.
                foreach (var font in MissingFonts)
                {
                    stack.OpenElement(9, "li");
                    stack.AddContent(10, font);
                    stack.CloseElement();
                }
                stack.CloseElement();

                stack.OpenComponent<FluentSpacer>(12);
                stack.CloseComponent();

                stack.OpenComponent<FluentButton>(14);
                stack.AddComponentParameter(15, "Appearance", Appearance.Accent);
                // This Id links the button to the FluentInputFile below through AnchorId, so
                // clicking it opens the file picker.
                stack.AddComponentParameter(16, "Id", "MyUploadStream");
                stack.AddAttribute(17, "ChildContent", (RenderFragment)(button => button.AddContent(18, "Choose file")));
                stack.CloseComponent();
            }));
            bar.CloseComponent();

            bar.OpenComponent<FluentProgress>(20);
            bar.AddComponentParameter(21, "Min", 0);
            bar.AddComponentParameter(22, "Max", 100);
            bar.AddComponentParameter(23, "Value", progressPercent);
            // A null progressPercent compares as false, so the bar stays hidden until the first
            // progress report.
            bar.AddComponentParameter(24, "Visible", progressPercent > 0);
            bar.CloseComponent();

            if (progressTitle != null)
            {
                bar.OpenComponent<FluentLabel>(25);
                bar.AddComponentParameter(26, "Alignment", HorizontalAlignment.Center);
                bar.AddAttribute(27, "ChildContent", (RenderFragment)(label => label.AddContent(28, progressTitle)));
                bar.CloseComponent();
            }
        }));
        builder.CloseComponent();

        builder.OpenComponent<FluentInputFile>(29);
        builder.AddComponentParameter(30, "AnchorId", "MyUploadStream");
        builder.AddComponentParameter(31, "DragDropZoneVisible", false);
        builder.AddComponentParameter(32, "Mode", InputFileMode.Stream);
        builder.AddComponentParameter(33, "Multiple", false);
        builder.AddComponentParameter(34, "Accept", GetValidExtensions());
        // The size limit comes from the persistence service's media upload maximum, not from a
        // constant.
        builder.AddComponentParameter(35, "MaximumFileSize", (long)persistenceService.GetMediaUploadMax());
        builder.AddComponentParameter(36, "OnFileUploaded", EventCallback.Factory.Create<FluentInputFileEventArgs>(this, OnFileUploadedAsync));
        builder.AddComponentParameter(37, "OnCompleted", EventCallback.Factory.Create<IEnumerable<FluentInputFileEventArgs>>(this, OnCompleted));
        builder.AddComponentReferenceCapture(38, value => myFileByStream = (FluentInputFile)value);
        builder.CloseComponent();
    }
}
