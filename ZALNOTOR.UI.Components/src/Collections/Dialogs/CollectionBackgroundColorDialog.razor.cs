
/*
 * Shows a dialog that lets the user choose a new solid background colour for a design collection
 * and stores it as an image. On start it loads the collection's design and background media and
 * asks the drawing service (GetCenterColorHexFromStream) for a hex colour, which seeds the picker.
 * If any step of that load fails, it logs, shows an error notification and falls back to black.
 * Save builds a one-colour image at the background's client size, encodes it as JPG and uploads it
 * to the background's existing media path, then closes the dialog returning Content. Cancel closes
 * the dialog without a result.
 */
using ZenroRo.Drawing.Abstractions;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;
using ZenroRo.Elite.TotalClient.Abstractions.NotificationV2;
using MessageTypes = ZenroRo.Elite.TotalClient.Abstractions.NotificationV2.MessageTypes;
using ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.FluentUI.AspNetCore.Components;

using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Icons = Microsoft.FluentUI.AspNetCore.Components.Icons;

namespace ZALNOTOR.UI.Components.Components.Collections.Dialogs
{
    public class CollectionBackgroundColorDialog : ComponentBase, Microsoft.FluentUI.AspNetCore.Components.IDialogContentComponent<CollectionDetailDTO>
    {
        /// <summary>
        /// Current picker value, held with a leading '#' while the dialog is open. It starts as
        /// CEColors.Black so that a render that happens before the async load finishes still has a
        /// value. The picker's ColorChanged callback overwrites it.
        /// </summary>
        public string? color { get; set; } = CEColors.Black;

        /// <summary>
        /// Created in OnInitialized over Content and shared by the EditForm and the Save button's
        /// Disabled check. Render code dereferences it with !, so it must exist before the first
        /// render.
        /// </summary>
        private EditContext? _editContext;

        [Inject]
        private IDrawingServiceV2 DrawingService { get; set; } = default!;

        [Inject]
        private IImageFormatter Formatter { get; set; } = default!;

        [Inject]
        private IDesignCollectionEditorServiceV2 designCollectionEditorService { get; set; } = default!;

        [Inject]
        private IDesignCollectionServiceV2 designCollectionService { get; set; } = default!;

        [Inject]
        private INotificationServiceV2 notificationService { get; set; } = default!;

        [Inject]
        private ILogger<CollectionBackgroundColorDialog> logger { get; set; } = default!;

        /// <summary>
        /// Cascaded by the FluentUI dialog host; it supplies the header title and the
        /// CloseAsync/CancelAsync calls that end the dialog.
        /// </summary>
        [CascadingParameter]
        public Microsoft.FluentUI.AspNetCore.Components.FluentDialog Dialog { get; set; } = default!;

        /// <summary>
        /// Collection being recoloured. Its CollectionUUID locates the design, and its Name appears
        /// in the error notification.
        /// </summary>
        [Parameter]
        public CollectionDetailDTO Content { get; set; } = default!;

        /// <summary>
        /// Hand-built render tree: a header with an icon and the title from the dialog parameters,
        /// a body form holding only the colour picker, and a footer with Save and Cancel.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<FluentDialogHeader>(0);
            builder.AddComponentParameter(1, "ShowDismiss", (bool?)true);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(header =>
            {
                header.OpenComponent<FluentStack>(3);
                header.AddComponentParameter(4, "VerticalAlignment", VerticalAlignment.Center);
                header.AddAttribute(5, "ChildContent", (RenderFragment)(stack =>
                {
                    stack.OpenComponent<FluentIcon<Icons.Regular.Size24.WindowApps>>(6);
                    stack.AddComponentParameter(7, "Value", new Icons.Regular.Size24.WindowApps());
                    stack.CloseComponent();

                    stack.OpenComponent<FluentLabel>(9);
                    stack.AddComponentParameter(10, "Typo", Typography.PaneHeader);
                    stack.AddAttribute(11, "ChildContent", (RenderFragment)(label =>
                    {
                        label.AddContent(12, Dialog.Instance.Parameters.Title);
                    }));
                    stack.CloseComponent();
                }));
                header.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<FluentDialogBody>(14);
            builder.AddAttribute(15, "ChildContent", (RenderFragment)(body =>
            {
                body.OpenComponent<EditForm>(16);
                body.AddComponentParameter(17, "EditContext", _editContext);
                body.AddComponentParameter(18, "FormName", "floor_message");
                body.AddAttribute(19, "ChildContent", (RenderFragment<EditContext>)(context => form =>
                {
                    form.OpenComponent<Misc.ColorPicker>(20);
                    form.AddComponentParameter(21, "Label", "New Background Color");
                    // Each pick overwrites color, so Save uses whatever the picker last reported.
                    form.AddComponentParameter(22, "ColorChanged", EventCallback.Factory.Create<string>(this, (string x) => color = x));
                    form.AddComponentParameter(23, "InitialValue", color);
                    form.CloseComponent();
                }));
                body.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<FluentDialogFooter>(25);
            builder.AddAttribute(26, "ChildContent", (RenderFragment)(footer =>
            {
                footer.OpenComponent<FluentButton>(27);
                footer.AddComponentParameter(28, "Appearance", (Appearance?)Appearance.Accent);
                // Recomputed on every render. No validator component is placed in this form.
                footer.AddComponentParameter(29, "Disabled", !_editContext!.Validate());
                footer.AddComponentParameter(30, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
                footer.AddAttribute(31, "ChildContent", (RenderFragment)(button =>
                {
                    button.AddContent(32, "Save");
                }));
                footer.CloseComponent();

                footer.OpenComponent<FluentButton>(34);
                footer.AddComponentParameter(35, "Appearance", (Appearance?)Appearance.Neutral);
                footer.AddComponentParameter(36, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelAsync));
                footer.AddAttribute(37, "ChildContent", (RenderFragment)(button =>
                {
                    button.AddContent(38, "Cancel");
                }));
                footer.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Runs before OnInitializedAsync, so the EditContext exists by the first render even while
        /// the load below is still awaiting.
        /// </summary>
        protected override void OnInitialized()
        {
            _editContext = new(Content);
        }

        protected override async Task OnInitializedAsync()
        {
            try
            {
                // Both fetches use CancellationToken.None, so closing the dialog does not stop
                // them.
                var design = await designCollectionEditorService.GetDesignAsync(Content.CollectionUUID, CancellationToken.None);

                var media = await designCollectionEditorService.GetMediaAsync(design.Background.MediaUUID, CancellationToken.None);

                string _color = DrawingService.GetCenterColorHexFromStream(media.Stream);

                // Prepends '#' to the service's hex string, e.g. "1A2B3C" becomes "#1A2B3C".
                // SaveAsync strips it again before drawing.
                color = _color.Insert(0, "#");
            }
            catch (Exception ex)
            {
                // Any failure among the design fetch, media fetch or colour read ends here. All of
                // them give the same warning, an error notification naming the collection, and a
                // black starting colour.
                logger.LogWarning(ex, "Design Library has invalid background image.");
                await notificationService.PushNotificationAsync($"Design Library {Content.Name} has invalid background image", MessageTypes.Error);

                color = CEColors.Black;
            }
            await base.OnInitializedAsync();
        }

        /// <summary>
        /// Acts only when the EditContext validates. It calls GetDesignAsync again rather than
        /// reusing the design loaded at start, so the image size and path come from that fresh
        /// result.
        /// </summary>
        async Task SaveAsync()
        {
            if (_editContext!.Validate())
            {
                DesignDTOV2 design = await designCollectionEditorService.GetDesignAsync(Content.CollectionUUID, CancellationToken.None);

                // TrimStart removes every leading '#', so "#1A2B3C" becomes "1A2B3C", the form
                // passed to CreateColorImage.
                color = color.TrimStart('#');

                // The image takes its width and height from the background's MediaClientRect, so
                // it matches the existing background area.
                MemoryStream stream = new(DrawingService.CreateColorImage(design.Background.MediaClientRect.Width, design.Background.MediaClientRect.Height, color));

                Stream content = Formatter.ToJpgStream(stream);

                // Writes to the background's existing MediaPath rather than to a new path.
                await designCollectionEditorService.UploadContentAsync(design,
                                                                       design.Background.MediaPath,
                                                                       content,
                                                                       CancellationToken.None);

                // Closes with the unchanged Content as the result; only the uploaded image carries
                // the new colour.
                await Dialog.CloseAsync(Content);
            }
        }

        /// <summary>
        /// Ends the dialog as cancelled. Nothing has been uploaded, since uploading happens only in
        /// SaveAsync.
        /// </summary>
        async Task CancelAsync()
        {
            await Dialog.CancelAsync();
        }
    }
}
