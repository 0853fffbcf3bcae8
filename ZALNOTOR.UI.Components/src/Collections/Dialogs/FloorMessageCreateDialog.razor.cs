/*
 * A Blazor dialog that adds a message to one floor of a design control, either from an uploaded
 * file or from a solid-colour placeholder, plus optional multi-line text. After the first render
 * it loads the design's floors and the floor messages that already exist. It fills a floor menu in
 * which floors that already have a message are disabled. The chosen floor, the message text and
 * the inherited Model, usePlaceholder and upload state drive both the hand-built render tree and
 * the append overrides. On save with a file, SaveWithContent appends the message first, stores the
 * new key in Content, uploads the stream to that key and closes the dialog with Content.
 */
using System.Linq.Expressions;

using ZALNOTOR.UI.Components.Components.Collections.Dialogs;
using ZALNOTOR.UI.Components.Components.Misc;

using ZenroRo.Drawing.Abstractions;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;
using ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;

using Icons = Microsoft.FluentUI.AspNetCore.Components.Icons;
using ImageExtensions = ZenroRo.Drawing.Abstractions.EliteExtensions.ImageExtensions;

namespace ZALNOTOR.UI.Components.Components.Collections.Dialogs;

/// <summary>
/// Adds floor selection and message text to the shared message-creation base, and supplies the
/// base's append and save hooks for floor messages.
/// </summary>
public class FloorMessageCreateDialog : MessageCreateDialogBase
{
    /// <summary>
    /// Stays null until a menu item is picked; while null the Ok button is disabled, and the append
    /// lambdas fall back to floor ordinal 0.
    /// </summary>
    private int? selectedFloor;

    /// <summary>
    /// Holds one entry per floor of the design, in design.Floors order, filled once after the first
    /// render; isDisabled is true when that floor ordinal already has a floor message, so the menu
    /// greys it out.
    /// </summary>
    private readonly List<(int itemValue, string itemText, bool isDisabled)> floorList = [];

    /// <summary>
    /// Holds the raw text-area content shared by both switch branches, so typed text survives
    /// toggling the switch; at append it is split on '\n', so "a\nb" becomes the lines ["a", "b"],
    /// and an empty value leaves Text unset.
    /// </summary>
    private string messageText = string.Empty;

    /// <summary>
    /// Loads data only on the first render, because AddRange would append the floors again on every
    /// later render; the data arrives after the initial render, so a re-render is requested
    /// explicitly.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            var design = await this.designCollectionEditorService.GetDesignAsync(this.Content.DesignControlCompositeKey.DesignKey.DesignCollectionUUID);

            var floorMessageDTOs = await this.designCollectionEditorService.GetFloorMessagesAsync(this.Content.DesignControlCompositeKey);

            // Collapses the existing messages to a set of ordinals, so duplicate messages on one
            // floor count once and each floor's lookup below is a set check.
            var ordinalsInUse = new HashSet<int>(floorMessageDTOs.Select(x => x.FloorOrdinal));

            // With floors of ordinals 1, 2 and 3 and an existing message on floor 2, this yields
            // (1, name, false), (2, name, true) and (3, name, false).
            this.floorList.AddRange(design.Floors.Select(floorDTO => (floorDTO.Ordinal, floorDTO.Name, ordinalsInUse.Contains(floorDTO.Ordinal))));

            // Without this re-render the floor menu would stay empty until some other event
            // rendered the dialog.
            await this.InvokeAsync(this.StateHasChanged);
        }

        // Runs the base class's after-render logic on every render, after the floor data has been
        // loaded on the first one.
        await base.OnAfterRenderAsync(firstRender);
    }

    /// <summary>
    /// Asynchronously appends a floor message with optional content to the design.
    /// </summary>
    /// <remarks>This method updates the design collection by appending a floor message, optionally using the
    /// specified media type and message text. The message is added to the selected floor.</remarks>
    /// <param name="selectedMediaType">The media type of the appended message, or <see langword="null"/> to append the message without media.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains the composite key identifying the
    /// appended message within the design collection.</returns>
    protected override async Task<IDesignControlMessageCompositeKey> AppendMessageWithContent(DisplayElementTypes? selectedMediaType)
    {
        // The key returned by the fast-forward call, not the dialog's own key, is the one the
        // message is appended to.
        var sourceKey = await this.designCollectionEditorService.FastForwardDesignKeyContentAsync(this.Content.DesignControlCompositeKey);

        // The lambda fills in the new message object before the service appends it and returns the
        // new message's composite key.
        return await this.designCollectionEditorService
            .AppendFloorMessageAsync(sourceKey,
                                     x =>
                                     {
                                         // Only whether a media type was passed matters: any
                                         // non-null value marks the element as Media, and the
                                         // placeholder takes the model's file name or an empty
                                         // string.
                                         if (selectedMediaType != null)
                                         {
                                             x.DisplayElementType = DisplayElementTypes.Media;

                                             x.Media = new()
                                             {
                                                 Placeholder = this.Model.NewFileName ?? "",
                                             };
                                         }

                                         if (!string.IsNullOrEmpty(this.messageText))
                                         {
                                             x.Text = this.messageText.Split('\n');
                                         }

                                         // The Ok button stays disabled without a floor, so the 0
                                         // fallback applies only if this is reached some other
                                         // way.
                                         x.FloorOrdinal = this.selectedFloor ?? 0;
                                     });
    }

    /// <summary>
    /// Appends a placeholder message to the design collection without file content.
    /// </summary>
    /// <remarks>Use this method to add a placeholder message when file content is not available or
    /// required. The method ensures the message has a unique and sanitized file name within the design collection.</remarks>
    /// <returns>A task that represents the asynchronous operation. The task result contains the composite key identifying the
    /// newly created design message in the collection.</returns>
    protected override async Task<IDesignControlMessageCompositeKey> AppendMessageWithoutContent()
    {
        // Builds a candidate name such as "~Intro.png" from "Intro", or "~.png" when NewFileName
        // is null. It asks the service for a name unique within the design collection, then makes
        // it safe and writes it back to the model, so the lambda below uses that final name as the
        // placeholder.
        this.Model.NewFileName = this.persistenceService.GetSafeFileName(await this.designCollectionEditorService.GetUniqueFileNameAsync(this.Content.DesignControlCompositeKey.DesignKey.DesignCollectionUUID, $"~{Model.NewFileName}.{ImageExtensions.png}"));

        // As in AppendMessageWithContent, the message is appended to the fast-forwarded key.
        var sourceKey = await this.designCollectionEditorService.FastForwardDesignKeyContentAsync(this.Content.DesignControlCompositeKey);

        return await this.designCollectionEditorService
            .AppendFloorMessageAsync(sourceKey,
                                     x =>
                                     {
                                         // This tests the name assigned just above, so the message
                                         // becomes Media exactly when that call produced a
                                         // non-null name.
                                         if (this.Model.NewFileName != null)
                                         {
                                             x.DisplayElementType = DisplayElementTypes.Media;

                                             x.Media = new()
                                             {
                                                 Placeholder = this.Model.NewFileName,
                                             };
                                         }

                                         // Text handling matches AppendMessageWithContent: a
                                         // non-empty message is split on '\n' into lines.
                                         if (!string.IsNullOrEmpty(this.messageText))
                                         {
                                             x.Text = this.messageText.Split('\n');
                                         }

                                         x.FloorOrdinal = this.selectedFloor ?? 0;
                                     });
    }

    /// <summary>
    /// Asynchronously saves the current design with associated content, including file contents and floor message
    /// settings.
    /// </summary>
    /// <remarks>If a file is included in the model, the method processes and uploads its content. If no file is
    /// present, the message is appended without media. The dialog is closed afterwards in both cases.</remarks>
    protected override async Task SaveWithContent()
    {
        // A file name in the model means a file was chosen, so its content must be prepared and
        // uploaded; otherwise only text and floor are stored.
        if (this.Model.NewFileName != null)
        {
            // The stream is prepared before appending, because the detected media type decides how
            // the message element is configured.
            var (mediaType, contentStream) = await this.PrepareContentStreamAsync();

            // The message must exist before the upload, since the upload is addressed by the key
            // returned here.
            var messageControlKey = await this.AppendMessageWithContent(mediaType);

            // The record copy carries the new message key, so the value passed to CloseAsync
            // identifies the created message.
            this.Content = this.Content with
            {
                Key = messageControlKey,
            };

            // Uploads under the model's file name, with the control rectangle passed along;
            // CancellationToken.None means closing or cancelling the dialog does not stop this
            // upload.
            await this.designCollectionEditorService.UploadContentAsync(messageControlKey, this.Model.NewFileName, contentStream, CancellationToken.None, this.Content.ControlRect);
        }
        else
        {
            // Appends a message with no media, only the text and floor; the returned key is
            // discarded and Content keeps its previous Key.
            await this.AppendMessageWithContent(null);
        }

        // Both branches close the dialog with the current Content as the result.
        await this.Dialog.CloseAsync(this.Content);
    }

    /// <summary>
    /// Only forwards to the base implementation; the placeholder path itself lives in the base
    /// class and AppendMessageWithoutContent.
    /// </summary>
    protected override Task SaveWithoutContent()
    {
        return base.SaveWithoutContent();
    }

    /// <summary>
    /// Menu item ids are the floor ordinals written as strings when the menu is built, so parsing
    /// gives the ordinal back; a null id maps to floor 0.
    /// </summary>
    private void HandleOnMenuChanged(MenuChangeEventArgs args)
    {
        this.selectedFloor = int.Parse(args.Id ?? "0");
    }

    /// <summary>
    /// First cannot miss here, because selectedFloor is only set from menu items built from
    /// floorList.
    /// </summary>
    private string GetFloorMenuButtonText()
    {
        if (this.selectedFloor.HasValue)
        {
            return $"Floor: {this.floorList.First(x => x.itemValue == this.selectedFloor).itemText}";
        }

        return "Select Floor";
    }

    /// <summary>
    /// Builds the markup by hand; each sequence number is a fixed constant per call site that
    /// Blazor's diffing relies on, so new nodes need new unique literals rather than computed or
    /// reused values. Loop bodies may repeat their numbers on every pass.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FluentDialogHeader>(0);
        builder.AddComponentParameter(1, "ShowDismiss", (bool?)true);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(headerBuilder =>
        {
            headerBuilder.OpenComponent<FluentStack>(3);
            headerBuilder.AddComponentParameter(4, "Orientation", Orientation.Horizontal);
            headerBuilder.AddAttribute(5, "ChildContent", (RenderFragment)(stackBuilder =>
            {
                stackBuilder.OpenComponent<FluentIcon<Icons.Regular.Size24.Settings>>(6);
                stackBuilder.AddComponentParameter(7, "Value", new Icons.Regular.Size24.Settings());
                stackBuilder.CloseComponent();

                stackBuilder.OpenComponent<FluentLabel>(8);
                stackBuilder.AddComponentParameter(9, "Typo", Typography.PaneHeader);
                stackBuilder.AddAttribute(10, "ChildContent", (RenderFragment)(labelBuilder =>
                {
                    // The header shows the title passed in the dialog's parameters.
                    labelBuilder.AddContent(11, this.Dialog.Instance.Parameters.Title);
                }));
                stackBuilder.CloseComponent();
            }));
            headerBuilder.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<FluentDialogBody>(12);
        builder.AddAttribute(13, "ChildContent", (RenderFragment)(bodyBuilder =>
        {
            bodyBuilder.OpenComponent<EditForm>(14);
            // Binds the form to the edit context kept by the base class.
            bodyBuilder.AddComponentParameter(15, "EditContext", this.editContext);
            bodyBuilder.AddAttribute(16, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder =>
            {
                // The switch picks the mode: off shows file upload, preview, progress and resize
                // options; on shows the slide-name, opacity and colour fields for a solid-colour
                // placeholder.
                formBuilder.OpenComponent<FluentSwitch>(17);
                formBuilder.AddComponentParameter(18, "Value", this.usePlaceholder);
                formBuilder.AddComponentParameter(19, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => { this.usePlaceholder = value; }));
                formBuilder.AddComponentParameter(20, "ValueExpression", (Expression<Func<bool>>)(() => this.usePlaceholder));
                formBuilder.AddAttribute(21, "ChildContent", (RenderFragment)(switchBuilder =>
                {
                    switchBuilder.AddContent(22, "Use Solid Color");
                }));
                formBuilder.CloseComponent();

                formBuilder.AddMarkupContent(23, "<hr>");

                if (!this.usePlaceholder)
                {
                    // Single-file stream upload without a drop zone, opened by the button whose Id
                    // matches AnchorId; accepted extensions, size limit and the upload callbacks
                    // come from the base class and persistence service.
                    formBuilder.OpenComponent<FluentInputFile>(24);
                    formBuilder.AddComponentParameter(25, "AnchorId", "MyUploadStream");
                    formBuilder.AddComponentParameter(26, "DragDropZoneVisible", false);
                    formBuilder.AddComponentParameter(27, "Mode", InputFileMode.Stream);
                    formBuilder.AddComponentParameter(28, "Multiple", false);
                    formBuilder.AddComponentParameter(29, "Accept", this.GetValidExtensions());
                    formBuilder.AddComponentParameter(30, "MaximumFileSize", (long)this.persistenceService.GetMediaUploadMax());
                    formBuilder.AddComponentParameter(31, "OnFileUploaded", EventCallback.Factory.Create<FluentInputFileEventArgs>(this, this.OnFileUploadedAsync));
                    formBuilder.AddComponentParameter(32, "OnCompleted", EventCallback.Factory.Create<IEnumerable<FluentInputFileEventArgs>>(this, this.OnCompleted));
                    formBuilder.AddComponentReferenceCapture(33, value => { this.myFileByStream = (FluentInputFile)value; });
                    formBuilder.CloseComponent();

                    // A preview of the chosen image appears once the model holds a stream, using
                    // the URL the base class stored.
                    if (this.Model.NewFileStream != null)
                    {
                        formBuilder.OpenElement(34, "img");
                        formBuilder.AddAttribute(35, "src", this.selectedURL);
                        formBuilder.AddAttribute(36, "width", "100%");
                        formBuilder.CloseElement();
                    }

                    // Conversion progress gets its own label and bar, shown only while its
                    // percentage is above zero.
                    if (this.conversionPercent > 0)
                    {
                        formBuilder.OpenComponent<FluentLabel>(37);
                        formBuilder.AddAttribute(38, "ChildContent", (RenderFragment)(labelBuilder =>
                        {
                            labelBuilder.AddMarkupContent(39, "Uploading");
                        }));
                        formBuilder.CloseComponent();

                        formBuilder.OpenComponent<FluentProgress>(40);
                        formBuilder.AddComponentParameter(41, "Min", (int?)0);
                        formBuilder.AddComponentParameter(42, "Max", (int?)100);
                        formBuilder.AddComponentParameter(43, "Value", (int?)this.conversionPercent);
                        formBuilder.AddComponentParameter(44, "Visible", this.conversionPercent > 0);
                        formBuilder.CloseComponent();

                        formBuilder.AddMarkupContent(45, "<br>");
                    }

                    // This second bar tracks the base class's upload progress and hides itself at
                    // zero.
                    formBuilder.OpenComponent<FluentProgress>(46);
                    formBuilder.AddComponentParameter(47, "Min", (int?)0);
                    formBuilder.AddComponentParameter(48, "Max", (int?)100);
                    formBuilder.AddComponentParameter(49, "Value", this.progressPercent);
                    formBuilder.AddComponentParameter(50, "Visible", this.progressPercent > 0);
                    formBuilder.CloseComponent();

                    formBuilder.OpenComponent<FluentLabel>(51);
                    formBuilder.AddComponentParameter(52, "Alignment", (HorizontalAlignment?)HorizontalAlignment.Center);
                    formBuilder.AddAttribute(53, "ChildContent", (RenderFragment)(labelBuilder =>
                    {
                        labelBuilder.AddContent(54, this.progressTitle);
                    }));
                    formBuilder.CloseComponent();

                    formBuilder.OpenComponent<FluentButton>(55);
                    formBuilder.AddComponentParameter(56, "Appearance", (Appearance?)Appearance.Accent);
                    // This Id must equal the AnchorId given to the FluentInputFile above, or the
                    // button will not open the file picker.
                    formBuilder.AddComponentParameter(57, "Id", "MyUploadStream");
                    formBuilder.AddAttribute(58, "ChildContent", (RenderFragment)(buttonBuilder =>
                    {
                        buttonBuilder.AddMarkupContent(59, "Choose file");
                    }));
                    formBuilder.CloseComponent();

                    formBuilder.OpenComponent<FluentSelect<ResizeType>>(60);
                    formBuilder.AddComponentParameter(61, "Label", "New Mode");
                    formBuilder.AddComponentParameter(62, "Value", this.Model.NewMode.ToString());
                    // Parses the selected option's value back into ResizeType; if parsing fails,
                    // mode keeps its default value and that is what gets stored.
                    formBuilder.AddAttribute(63, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
                    {
                        Enum.TryParse<ResizeType>(e.Value.ToString(), out var mode);
                        this.Model.NewMode = mode;
                    }));
                    formBuilder.AddAttribute(64, "ChildContent", (RenderFragment)(selectBuilder =>
                    {
                        selectBuilder.OpenComponent<FluentOption<ResizeType>>(65);
                        // Option values must spell ResizeType member names exactly for the parse
                        // above; the last option, "ScaleToFull", is shown to the user as "Fill
                        // Area".
                        selectBuilder.AddComponentParameter(66, "Value", "PreserveSize");
                        selectBuilder.AddAttribute(67, "ChildContent", (RenderFragment)(optionBuilder =>
                        {
                            optionBuilder.AddMarkupContent(68, "Preserve Size");
                        }));
                        selectBuilder.CloseComponent();

                        selectBuilder.OpenComponent<FluentOption<ResizeType>>(69);
                        selectBuilder.AddComponentParameter(70, "Value", "PreserveSizeAndCenter");
                        selectBuilder.AddAttribute(71, "ChildContent", (RenderFragment)(optionBuilder =>
                        {
                            optionBuilder.AddMarkupContent(72, "Preserve Size and Center");
                        }));
                        selectBuilder.CloseComponent();

                        selectBuilder.OpenComponent<FluentOption<ResizeType>>(73);
                        selectBuilder.AddComponentParameter(74, "Value", "Stretch");
                        selectBuilder.AddAttribute(75, "ChildContent", (RenderFragment)(optionBuilder =>
                        {
                            optionBuilder.AddMarkupContent(76, "Stretch");
                        }));
                        selectBuilder.CloseComponent();

                        selectBuilder.OpenComponent<FluentOption<ResizeType>>(77);
                        selectBuilder.AddComponentParameter(78, "Value", "Fit");
                        selectBuilder.AddAttribute(79, "ChildContent", (RenderFragment)(optionBuilder =>
                        {
                            optionBuilder.AddMarkupContent(80, "Fit");
                        }));
                        selectBuilder.CloseComponent();

                        selectBuilder.OpenComponent<FluentOption<ResizeType>>(81);
                        selectBuilder.AddComponentParameter(82, "Value", "ScaleToFull");
                        selectBuilder.AddAttribute(83, "ChildContent", (RenderFragment)(optionBuilder =>
                        {
                            optionBuilder.AddMarkupContent(84, "Fill Area");
                        }));
                        selectBuilder.CloseComponent();
                    }));
                    formBuilder.CloseComponent();

                    formBuilder.AddMarkupContent(85, "<hr>");

                    formBuilder.OpenComponent<FluentTextArea>(86);
                    formBuilder.AddComponentParameter(87, "Name", "message");
                    formBuilder.AddComponentParameter(88, "Label", "Messages");
                    formBuilder.AddComponentParameter(89, "Value", this.messageText);
                    formBuilder.AddComponentParameter(90, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { this.messageText = value; }));
                    formBuilder.AddComponentParameter(91, "ValueExpression", (Expression<Func<string>>)(() => this.messageText));
                    formBuilder.CloseComponent();
                }
                else
                {
                    // In placeholder mode the slide name is stored in Model.NewFileName, which
                    // AppendMessageWithoutContent later turns into a unique file name.
                    formBuilder.OpenComponent<FluentTextField>(92);
                    formBuilder.AddComponentParameter(93, "Label", "Slide Name");
                    formBuilder.AddComponentParameter(94, "Value", this.Model.NewFileName);
                    formBuilder.AddComponentParameter(95, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { this.Model.NewFileName = value; }));
                    formBuilder.AddComponentParameter(96, "ValueExpression", (Expression<Func<string>>)(() => this.Model.NewFileName));
                    formBuilder.CloseComponent();

                    // Opacity runs from 0 to 1 in steps of 0.01, and the label shows it as a whole
                    // percentage, so 0.35 displays as "35%".
                    formBuilder.OpenComponent<FluentSlider<float>>(97);
                    formBuilder.AddComponentParameter(98, "Label", "Opacity");
                    formBuilder.AddComponentParameter(99, "Max", 1f);
                    formBuilder.AddComponentParameter(100, "Min", 0f);
                    formBuilder.AddComponentParameter(101, "Step", 0.01f);
                    formBuilder.AddComponentParameter(102, "Value", this.placeholderAlphaHex);
                    formBuilder.AddComponentParameter(103, "ValueChanged", EventCallback.Factory.Create<float>(this, value => { this.placeholderAlphaHex = value; }));
                    formBuilder.AddComponentParameter(104, "ValueExpression", (Expression<Func<float>>)(() => this.placeholderAlphaHex));
                    formBuilder.AddAttribute(105, "ChildContent", (RenderFragment)(sliderBuilder =>
                    {
                        sliderBuilder.AddContent(106, (this.placeholderAlphaHex * 100f).ToString("F0"));
                        sliderBuilder.AddContent(107, "%");
                    }));
                    formBuilder.CloseComponent();

                    // A null colour starts the picker at "Black"; each change is stored back into
                    // placeholderColor.
                    formBuilder.OpenComponent<ColorPicker>(108);
                    formBuilder.AddComponentParameter(109, "Label", "Placeholder:");
                    formBuilder.AddComponentParameter(110, "ColorChanged", EventCallback.Factory.Create<string>(this, x => { this.placeholderColor = x; }));
                    formBuilder.AddComponentParameter(111, "InitialValue", this.placeholderColor ?? "Black");
                    formBuilder.CloseComponent();

                    formBuilder.AddMarkupContent(112, "<hr>");

                    // The placeholder branch binds the same messageText as the upload branch.
                    formBuilder.OpenComponent<FluentTextArea>(113);
                    formBuilder.AddComponentParameter(114, "Name", "message");
                    formBuilder.AddComponentParameter(115, "Label", "Messages");
                    formBuilder.AddComponentParameter(116, "Value", this.messageText);
                    formBuilder.AddComponentParameter(117, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { this.messageText = value; }));
                    formBuilder.AddComponentParameter(118, "ValueExpression", (Expression<Func<string>>)(() => this.messageText));
                    formBuilder.CloseComponent();
                }

                formBuilder.OpenComponent<FluentMenuButton>(119);
                // Shows "Select Floor" until a floor is chosen, then "Floor: " followed by that
                // floor's name.
                formBuilder.AddComponentParameter(120, "Text", this.GetFloorMenuButtonText());
                formBuilder.AddComponentParameter(121, "OnMenuChanged", EventCallback.Factory.Create<MenuChangeEventArgs>(this, this.HandleOnMenuChanged));
                formBuilder.AddAttribute(122, "ChildContent", (RenderFragment)(menuBuilder =>
                {
                    // Wraps the items in a box limited to 200px that scrolls, so designs with many
                    // floors keep the menu short.
                    menuBuilder.OpenElement(123, "div");
                    menuBuilder.AddAttribute(124, "style", "max-height: 200px; overflow-y: auto;");

                    foreach (var floor in this.floorList)
                    {
                        menuBuilder.OpenComponent<FluentMenuItem>(125);
                        // Floors that already have a message are disabled, which keeps a second
                        // message off a floor through this menu.
                        menuBuilder.AddComponentParameter(126, "Disabled", floor.isDisabled);
                        menuBuilder.AddComponentParameter(127, "Id", floor.itemValue.ToString());
                        menuBuilder.AddAttribute(128, "ChildContent", (RenderFragment)(itemBuilder =>
                        {
                            itemBuilder.AddContent(129, floor.itemText);
                        }));
                        menuBuilder.CloseComponent();
                    }

                    menuBuilder.CloseElement();
                }));
                formBuilder.CloseComponent();
            }));
            bodyBuilder.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<FluentDialogFooter>(130);
        builder.AddAttribute(131, "ChildContent", (RenderFragment)(footerBuilder =>
        {
            // Ok is disabled while saving, while no floor is chosen, or in upload mode when there
            // is neither a stream nor text. For example, placeholder mode with floor 2 and empty
            // text enables it, and upload mode with no file but the text "Hi" and a floor also
            // enables it.
            var isOkDisabled = this.Saving
                               || (this.Model.NewFileStream == null && string.IsNullOrEmpty(this.messageText) && !this.usePlaceholder)
                               || !this.selectedFloor.HasValue;

            footerBuilder.OpenComponent<FluentButton>(132);
            footerBuilder.AddComponentParameter(133, "Appearance", (Appearance?)Appearance.Accent);
            // SaveAsync and CancelAsync come from the base class; Ok stays disabled until the
            // conditions above are met.
            footerBuilder.AddComponentParameter(134, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, this.SaveAsync));
            footerBuilder.AddComponentParameter(135, "Disabled", isOkDisabled);
            footerBuilder.AddAttribute(136, "ChildContent", (RenderFragment)(buttonBuilder =>
            {
                buttonBuilder.AddContent(137, "Ok");
            }));
            footerBuilder.CloseComponent();

            footerBuilder.OpenComponent<FluentButton>(138);
            footerBuilder.AddComponentParameter(139, "Appearance", (Appearance?)Appearance.Neutral);
            footerBuilder.AddComponentParameter(140, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, this.CancelAsync));
            footerBuilder.AddAttribute(141, "ChildContent", (RenderFragment)(buttonBuilder =>
            {
                buttonBuilder.AddContent(142, "Cancel");
            }));
            footerBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
