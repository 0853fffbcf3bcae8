/*
 * Blazor component that loads a floor message, the design it belongs to and the matching control
 * for one composite key, and reloads whenever the editor service or the global state raises a
 * refresh event. OnParametersSet stores the incoming key in lastKey, and GetDataBackgroundAsync
 * takes the design key from lastKey to fetch the message. It then loads the design by collection
 * UUID and picks the control matching the fast-forwarded key. The edit, button-label, download and
 * title members all read the resulting snapshot, and a finished edit dialog swaps lastKey and
 * triggers a manual refresh.
 */
using ZALNOTOR.UI.Components.Components.Collections.Dialogs;
using ZALNOTOR.UI.Components.Components.Common;
using ZALNOTOR.UI.Components.Components.Tasks;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using ZenroRo.FluentUI.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace ZALNOTOR.UI.Components.Components.Collections
{
    /// <summary>
    /// Displays detailed information about a floor slide, including its message content, control details, and associated
    /// media.
    /// </summary>
    /// <remarks>FloorSlideDetails is a Blazor component that fetches and presents the information for a
    /// specific floor slide, such as its message, associated media, and control. The component supports
    /// navigation, automatic refresh of data, and editing of the slide's text.</remarks>
    public partial class FloorSlideDetails : DataFetcherComponent<FloorSlideDetails.FloorSlideDetailDTO>
    {
        /// <summary>
        /// Snapshot produced by each fetch; the message, its design and the selected control are
        /// read together by every UI helper below.
        /// </summary>
        public record FloorSlideDetailDTO(DesignDTOV2 Design, ControlDTOV2 Control, FloorMessageDTOV2 MessageDTOV2);

        private readonly CancellationTokenSource s_cts = new();

        /// <summary>
        /// Supplies the design key for the message fetch; it is replaced on every parameter set and
        /// by a successful edit dialog result.
        /// </summary>
        private IDesignControlMessageCompositeKey lastKey;

        /// <summary>
        /// Gets or sets the composite key used to identify a message from a control within a design.
        /// </summary>
        [Parameter]
        public required DesignControlMessageCompositeKeyDTOV2 DesignControlMessageKey { get; set; }

        [Inject]
        public IDesignCollectionEditorServiceV2 designCollectionEditorService { get; set; } = null!;
        [Inject]
        public IEliteNavigationService eliteNavigationService { get; set; } = null!;

        [Inject]
        private CEGlobalState CEGlobalState { get; set; } = null!;

        [Inject]
        private IEditTextOverlayDialogFactory DisplayElementDialogFactory { get; set; } = null!;

        private DesignControlMessageCompositeKeyDTOV2? previousDesignControlMessageKey { get; set; }

        private DownloadHidden _downloadhiddencontrol { get; set; }

        protected override void OnParametersSet()
        {
            // Resetting here means a new parameter value discards any key taken from an earlier
            // edit.
            lastKey = DesignControlMessageKey;
            base.OnParametersSet();
        }

        protected override async Task<DataFetcherOptions> SetDataFetcherOptionsAsync(DataFetcherOptions options)
        {
            options.DefaultValue = null!;
            // Either source raising its event makes the base class re-run GetDataBackgroundAsync.
            options.AutomaticRefreshEvents =
            [
                CreateRefreshEvent(designCollectionEditorService),
                CreateRefreshEvent(CEGlobalState),
            ];

            return await base.SetDataFetcherOptionsAsync(options);
        }

        protected override async Task<FloorSlideDetailDTO> GetDataBackgroundAsync(CancellationToken cancellationToken)
        {
            // The fast-forwarded key is used only for its ControlKey when choosing the control.
            DesignControlMessageCompositeKeyDTOV2 ffhash = await designCollectionEditorService.FastForwardDesignKeyContentAsync((DesignControlMessageKey), cancellationToken);
            // Keeps the parameter's control and message parts but swaps in lastKey's design key,
            // so an edited message is fetched under its newer design.
            FloorMessageDTOV2 fmTemp = await designCollectionEditorService.GetFloorMessageAsync(DesignControlMessageKey with { DesignKey = lastKey.DesignKey }, CancellationToken.None);
            DesignDTOV2 design = await designCollectionEditorService.GetDesignAsync(fmTemp.DesignKey.DesignCollectionUUID, CancellationToken.None);
            // First throws InvalidOperationException when no control in the design has the
            // fast-forwarded ControlKey.
            ControlDTOV2 ? control = design.Controls.Where(x => x.ControlKey == ffhash.ControlKey).First();
            return new FloorSlideDetailDTO(design, control, fmTemp);
        }

        public async Task OnFloorMessageEditClicked()
        {
            FloorSlideDetailDTO data = GetDataSnapshot()!;
            DisplayElementDialogDTO displayElementDialogDTO = new DisplayElementDialogDTO() with { MessageDTOV2 = data.MessageDTOV2, DesignUUID = DesignControlMessageKey.DesignKey.DesignCollectionUUID };
            if (data != null)
            {
                CEDialogResult<IDesignControlMessageCompositeKey>? result = await DisplayElementDialogFactory.OpenEditDialogAsync(displayElementDialogDTO, LifetimeCancellationToken);

                // Only a confirmed dialog that returns a key changes lastKey; a cancelled dialog
                // leaves the current data untouched.
                if (!result.Cancelled && result.Data is not null)
                {
                    lastKey = result.Data;
                    base.ManualRefreshDataAsync();
                }
            }
        }

        public string GetButtonName()
        {
            // Any text entry on the message labels the button "Edit Text"; zero entries give "Add
            // Text".
            return GetDataSnapshot().MessageDTOV2.Text.Count > 0 ? "Edit Text" : "Add Text";
        }

        /// <summary>
        /// Asynchronously downloads the video file of the current floor message, if media is available.
        /// </summary>
        /// <remarks>If no media is associated with the current message, no action is taken.</remarks>
        private async Task DownloadVideo()
        {
            FloorMessageDTOV2? data = GetDataSnapshot()?.MessageDTOV2;
            if (data != null)
            {
                if (data.Media != null)
                {
                    // Fetches the media by its UUID and passes its stream and MediaPath to the
                    // hidden download control.
                    var video = await designCollectionEditorService.GetMediaAsync(data.Media.MediaUUID, LifetimeCancellationToken);

                    await _downloadhiddencontrol.Download(video.Stream, video.Media.MediaPath);
                }
            }
        }

        public string getTitle()
        {
            FloorSlideDetailDTO data = GetDataSnapshot();
            ArgumentNullException.ThrowIfNull(data, nameof(data));

            if (data.MessageDTOV2?.Media != null)
            {
                // Example: MediaPath "~/clips/intro.mp4" becomes "/clips/intro.mp4", the extension
                // is ".mp4", and the substring before its last occurrence yields "/clips/intro".
                string Title = data.MessageDTOV2.Media.MediaPath.TrimStart('~');
                string extension = Path.GetExtension(Title);

                Title = Title.Substring(0, Title.LastIndexOf(extension)).TrimEnd('.');
                return Title;
            }
            // Without media the title falls back to the display element type name, or "Unknown
            // Type" when the message itself is null.
            return data.MessageDTOV2?.DisplayElementType.ToString() ?? "Unknown Type";
        }
    }
}
