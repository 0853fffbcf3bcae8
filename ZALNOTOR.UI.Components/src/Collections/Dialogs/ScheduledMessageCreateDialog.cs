/*
 * Blazor dialog that adds a scheduled message to a design collection, either from an uploaded
 * media file or from a solid-colour placeholder. The render tree is built by hand: a header with
 * an icon and the dialog title, an EditForm body, and an Ok/Cancel footer. A switch bound to
 * usePlaceholder picks which body section is drawn, upload controls or placeholder controls (name,
 * opacity slider, colour picker). Both append methods first fast-forward the design key through
 * designCollectionEditorService, then create a message with one 15-second period. SaveWithContent
 * chains stream preparation, the append, the upload and closing the dialog, in that order.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;
using ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;
using Icons = Microsoft.FluentUI.AspNetCore.Components.Icons;
namespace ZALNOTOR.UI.Components.Components.Collections.Dialogs
{
    public class ScheduledMessageCreateDialog : MessageCreateDialogBase
    {
        /// <summary>
        /// Builds the message for an uploaded file; the caller supplies the media type that was
        /// detected while preparing the stream, and the returned key identifies the new message.
        /// </summary>
        protected override async Task<IDesignControlMessageCompositeKey> AppendMessageWithContent(DisplayElementTypes? selectedMediaType)
        {

            // The append below is keyed off the key returned here, not off
            // Content.DesignControlCompositeKey directly.
            var key = await this.designCollectionEditorService.FastForwardDesignKeyContentAsync(Content.DesignControlCompositeKey);
            var result = await this.designCollectionEditorService.AppendScheduledMessageAsync(key, x =>
            {
                // The collection expression replaces the periods with exactly one entry: 15
                // seconds, every day, with ValidDirections.Configured.
                x.Periods = [new SchedulePeriodDTO
                {
                    Duration = TimeSpan.FromSeconds(15),
                    ValidDirections = ValidDirections.Configured,
                    Days = ScheduleDays.All
                }];

                // A null media type falls back to the enum's default value rather than failing.
                x.DisplayElementType = selectedMediaType ?? default;
                // When NewFileName is null the placeholder becomes an empty string, so Placeholder
                // is never null here.
                x.Media = new MediaDTO
                {
                    Placeholder = Model.NewFileName ?? string.Empty
                };
            });

            return result;
        }

        /// <summary>
        /// Builds a message that has no uploaded media; its media placeholder carries the generated
        /// file name, and the display type is always transparent media.
        /// </summary>
        protected override async Task<IDesignControlMessageCompositeKey> AppendMessageWithoutContent()
        {
            // The candidate name is "~" plus NewFileName plus the ImageExtensions.png extension,
            // so "Intro" becomes "~Intro." followed by that extension. GetUniqueFileNameAsync
            // resolves it within the collection identified by DesignCollectionUUID, and the result
            // goes through GetSafeFileName with '_'.
            var safeName = this.persistenceService.GetSafeFileName(await this.designCollectionEditorService.GetUniqueFileNameAsync(Content.DesignControlCompositeKey.DesignKey.DesignCollectionUUID, $"~{Model.NewFileName}.{ZenroRo.Drawing.Abstractions.EliteExtensions.ImageExtensions.png}"), '_');
            // Written back so the placeholder set below and any later use of Model see the final
            // unique, safe name instead of what the user typed.
            Model.NewFileName = safeName;

            var key = await this.designCollectionEditorService.FastForwardDesignKeyContentAsync(Content.DesignControlCompositeKey);
            var result = await this.designCollectionEditorService.AppendScheduledMessageAsync(key, x =>
            {
                // Same single 15-second, every-day period as the content variant.
                x.Periods = [new SchedulePeriodDTO
                {
                    Duration = TimeSpan.FromSeconds(15),
                    ValidDirections = ValidDirections.Configured,
                    Days = ScheduleDays.All
                }];

                // Fixed to TransparentMedia regardless of any media type, because there is no file
                // to take a type from.
                x.DisplayElementType = DisplayElementTypes.TransparentMedia;
                x.Media = new MediaDTO
                {
                    Placeholder = Model.NewFileName
                };
            });

            return result;
        }

        /// <summary>
        /// The order matters: the stream is prepared first because it yields the media type the
        /// append needs, and the upload comes after the append because it needs the new message
        /// key.
        /// </summary>
        protected override async Task SaveWithContent()
        {
            var (selectedMediaType, contentStream) = await PrepareContentStreamAsync();
            var messageKey = await AppendMessageWithContent(selectedMediaType);
            // Content is a record, so this makes a copy carrying the new key; the copy is what
            // CloseAsync hands back to the dialog's caller.
            Content = Content with { Key = messageKey };

            // Uploads under Model.NewFileName and passes Content.ControlRect along with the
            // stream.
            await this.designCollectionEditorService.UploadContentAsync(messageKey, Model.NewFileName, contentStream, default, Content.ControlRect);
            await Dialog.CloseAsync(Content);
        }

        /// <summary>
        /// Sequence numbers are fixed literals because Blazor diffs by them; each one must stay
        /// tied to its source position, and the conditional sections use separate ranges so they
        /// never collide when toggled.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<FluentDialogHeader>(0);
            builder.AddComponentParameter(1, "ShowDismiss", (bool?)true);
            builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(header =>
            {
                header.OpenComponent<FluentStack>(3);
                header.AddComponentParameter(4, "Orientation", Orientation.Horizontal);
                header.AddComponentParameter(5, "ChildContent", (RenderFragment)(stack =>
                {
                    stack.OpenComponent<FluentIcon<Icons.Regular.Size24.Settings>>(6);
                    stack.AddComponentParameter(7, "Value", new Icons.Regular.Size24.Settings());
                    stack.CloseComponent();
                    stack.OpenComponent<FluentLabel>(9);
                    stack.AddComponentParameter(10, "Typo", Typography.PaneHeader);
                    // The header text comes from the Title parameter the dialog was opened with.
                    stack.AddComponentParameter(11, "ChildContent", (RenderFragment)(label => label.AddContent(12, Dialog.Instance.Parameters.Title)));
                    stack.CloseComponent();
                }));
                header.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<FluentDialogBody>(14);
            builder.AddComponentParameter(15, "ChildContent", (RenderFragment)(body =>
            {
                body.OpenComponent<EditForm>(16);
                body.AddComponentParameter(17, "EditContext", editContext);
                // The EditContext argument is ignored; the form body is drawn by BuildFormContent
                // against the same builder.
                body.AddComponentParameter(18, "ChildContent", (RenderFragment<EditContext>)(context => form => BuildFormContent(form)));
                body.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<FluentDialogFooter>(125);
            builder.AddComponentParameter(126, "ChildContent", (RenderFragment)(footer =>
            {
                footer.OpenComponent<FluentButton>(127);
                footer.AddComponentParameter(128, "Appearance", (Appearance?)Appearance.Accent);
                footer.AddComponentParameter(129, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
                // && binds tighter than ||, so Ok is disabled while saving, or when no file stream
                // exists outside placeholder mode. Example: Saving false, NewFileStream null,
                // usePlaceholder true gives false || (true && false), so the button is enabled.
                footer.AddComponentParameter(130, "Disabled", Saving || Model.NewFileStream == null && !usePlaceholder);
                footer.AddComponentParameter(131, "ChildContent", (RenderFragment)(button => button.AddContent(132, "Ok")));
                footer.CloseComponent();
                footer.OpenComponent<FluentButton>(134);
                footer.AddComponentParameter(135, "Appearance", (Appearance?)Appearance.Neutral);
                footer.AddComponentParameter(136, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelAsync));
                footer.AddComponentParameter(137, "ChildContent", (RenderFragment)(button => button.AddContent(138, "Cancel")));
                footer.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void BuildFormContent(RenderTreeBuilder form)
        {
            form.OpenComponent<FluentSwitch>(19);
            form.AddComponentParameter(20, "Value", usePlaceholder);
            // Flipping the switch assigns usePlaceholder, and the re-render swaps the upload
            // section for the placeholder section.
            form.AddComponentParameter(21, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => usePlaceholder = value));
            form.AddComponentParameter(22, "ValueExpression", (Expression<Func<bool>>)(() => usePlaceholder));
            form.AddComponentParameter(23, "ChildContent", (RenderFragment)(label => label.AddContent(24, "Use Solid Color")));
            form.CloseComponent();

            if (!usePlaceholder)
            {
                BuildUploadContent(form);
            }
            else
            {
                BuildPlaceholderContent(form);
            }
        }

        private void BuildUploadContent(RenderTreeBuilder form)
        {
            form.OpenComponent<FluentInputFile>(25);
            // This AnchorId must match the Id "MyUploadStream" given to the "Choose file" button
            // further down; that button is what opens the file picker, since the drag-drop zone is
            // hidden.
            form.AddComponentParameter(26, "AnchorId", "MyUploadStream");
            form.AddComponentParameter(27, "DragDropZoneVisible", false);
            form.AddComponentParameter(28, "Mode", InputFileMode.Stream);
            form.AddComponentParameter(29, "Multiple", false);
            form.AddComponentParameter(30, "Accept", GetValidExtensions());
            // The size limit comes from the persistence service and is cast to long, the type the
            // component parameter expects.
            form.AddComponentParameter(31, "MaximumFileSize", (long)persistenceService.GetMediaUploadMax());
            form.AddComponentParameter(32, "OnFileUploaded", EventCallback.Factory.Create<FluentInputFileEventArgs>(this, OnFileUploadedAsync));
            form.AddComponentParameter(33, "OnCompleted", EventCallback.Factory.Create<IEnumerable<FluentInputFileEventArgs>>(this, OnCompleted));
            // Keeps a reference to the rendered input in myFileByStream each time it renders.
            form.AddComponentReferenceCapture(34, value => myFileByStream = (FluentInputFile)value);
            form.CloseComponent();

            // The preview only appears once a stream has been set, and it shows whatever
            // selectedURL holds.
            if (Model.NewFileStream != null)
            {
                form.OpenElement(35, "img");
                form.AddAttribute(36, "src", selectedURL);
                form.AddAttribute(37, "width", "100%");
                form.CloseElement();
            }
            form.AddMarkupContent(38, "<br>");

            // The "Uploading" label and conversion bar are drawn only while conversionPercent is
            // positive, so inside this block Visible is always true.
            if (conversionPercent > 0)
            {
                form.OpenComponent<FluentLabel>(39);
                form.AddComponentParameter(40, "ChildContent", (RenderFragment)(label => label.AddMarkupContent(41, "Uploading")));
                form.CloseComponent();
                form.OpenComponent<FluentProgress>(43);
                form.AddComponentParameter(44, "Min", (int?)0);
                form.AddComponentParameter(45, "Max", (int?)100);
                form.AddComponentParameter(46, "Value", (int?)conversionPercent);
                form.AddComponentParameter(47, "Visible", conversionPercent > 0);
                form.CloseComponent();
                form.AddMarkupContent(48, "<br>");
            }

            form.OpenComponent<FluentProgress>(49);
            form.AddComponentParameter(50, "Min", (int?)0);
            form.AddComponentParameter(51, "Max", (int?)100);
            // A second bar shows progressPercent and stays hidden while it is zero or less.
            form.AddComponentParameter(52, "Value", progressPercent);
            form.AddComponentParameter(53, "Visible", progressPercent > 0);
            form.CloseComponent();

            form.OpenComponent<FluentLabel>(55);
            form.AddComponentParameter(56, "Alignment", (HorizontalAlignment?)HorizontalAlignment.Center);
            form.AddComponentParameter(57, "ChildContent", (RenderFragment)(label => label.AddContent(58, progressTitle)));
            form.CloseComponent();
            form.AddMarkupContent(59, "<br>");

            // Each entry in errorMessages yields its own label with the file name and message,
            // separated by line breaks.
            if (errorMessages != null && errorMessages.Count > 0)
            {
                foreach (var (file, message) in errorMessages)
                {
                    form.OpenComponent<FluentLabel>(60);
                    form.AddComponentParameter(61, "ChildContent", (RenderFragment)(label =>
                    {
                        label.AddMarkupContent(62, "Error uploading file \"");
                        label.AddContent(63, file);
                        label.AddMarkupContent(64, "\"<br>");
                        label.AddContent(65, message);
                    }));
                    form.CloseComponent();
                    form.AddMarkupContent(66, "<br>");
                }
            }

            form.OpenComponent<FluentButton>(67);
            form.AddComponentParameter(68, "Appearance", (Appearance?)Appearance.Accent);
            form.AddComponentParameter(69, "Id", "MyUploadStream");
            form.AddComponentParameter(70, "ChildContent", (RenderFragment)(button => button.AddMarkupContent(71, "Choose file")));
            form.CloseComponent();
            form.AddMarkupContent(72, "<hr>");

            form.OpenComponent<FluentSelect<ResizeType>>(73);
            form.AddComponentParameter(74, "Label", "New Mode");
            form.AddComponentParameter(75, "Value", Model.NewMode.ToString());
            // The raw option string is parsed into ResizeType; if parsing fails, TryParse leaves
            // mode at the enum default and NewMode is set to that default.
            form.AddComponentParameter(76, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
            {
                Enum.TryParse<ResizeType>(e.Value.ToString(), out var mode);
                Model.NewMode = mode;
            }));
            form.AddComponentParameter(77, "ChildContent", (RenderFragment)(select =>
            {
                // Each option uses sequences base to base+3, so bases spaced five apart (78, 83,
                // 88, 93, 98) never overlap, and the last range ends at 101, just before the
                // placeholder section starts at 102.
                AddResizeOption(select, 78, "PreserveSize", "Preserve Size");
                AddResizeOption(select, 83, "PreserveSizeAndCenter", "Preserve Size and Center");
                AddResizeOption(select, 88, "Stretch", "Stretch");
                AddResizeOption(select, 93, "Fit", "Fit");
                AddResizeOption(select, 98, "ScaleToFull", "Fill Area");
            }));
            form.CloseComponent();
        }

        /// <summary>
        /// Renders one FluentOption whose value is the ResizeType member name as a string, matching
        /// what the onchange handler parses back.
        /// </summary>
        private static void AddResizeOption(RenderTreeBuilder select, int sequence, string value, string text)
        {
            select.OpenComponent<FluentOption<ResizeType>>(sequence);
            select.AddComponentParameter(sequence + 1, "Value", value);
            select.AddComponentParameter(sequence + 2, "ChildContent", (RenderFragment)(option => option.AddMarkupContent(sequence + 3, text)));
            select.CloseComponent();
        }

        private void BuildPlaceholderContent(RenderTreeBuilder form)
        {
            form.OpenComponent<FluentTextField>(102);
            form.AddComponentParameter(103, "Label", "Slide Name");
            form.AddComponentParameter(104, "Value", Model.NewFileName);
            // This name is the one AppendMessageWithoutContent turns into a unique file name.
            form.AddComponentParameter(105, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Model.NewFileName = value));
            form.AddComponentParameter(106, "ValueExpression", (Expression<Func<string>>)(() => Model.NewFileName));
            form.CloseComponent();

            // Opacity runs from 0 to 1 in 0.01 steps and is stored in placeholderAlphaHex; the
            // caption shows it as a whole percentage, so 0.35 displays as "35%".
            form.OpenComponent<FluentSlider<float>>(108);
            form.AddComponentParameter(109, "Label", "Opacity");
            form.AddComponentParameter(110, "Max", 1f);
            form.AddComponentParameter(111, "Min", 0f);
            form.AddComponentParameter(112, "Step", 0.01f);
            form.AddComponentParameter(113, "Value", placeholderAlphaHex);
            form.AddComponentParameter(114, "ValueChanged", EventCallback.Factory.Create<float>(this, value => placeholderAlphaHex = value));
            form.AddComponentParameter(115, "ValueExpression", (Expression<Func<float>>)(() => placeholderAlphaHex));
            form.AddComponentParameter(116, "ChildContent", (RenderFragment)(slider =>
            {
                slider.AddContent(117, (placeholderAlphaHex * 100f).ToString("F0"));
                slider.AddContent(118, "%");
            }));
            form.CloseComponent();

            form.OpenComponent<Misc.ColorPicker>(120);
            form.AddComponentParameter(121, "Label", "Placeholder:");
            form.AddComponentParameter(122, "ColorChanged", EventCallback.Factory.Create<string>(this, x => placeholderColor = x));
            // The picker starts at "Black" while no colour has been chosen; each change is stored
            // in placeholderColor.
            form.AddComponentParameter(123, "InitialValue", placeholderColor ?? "Black");
            form.CloseComponent();
        }
    }
}
