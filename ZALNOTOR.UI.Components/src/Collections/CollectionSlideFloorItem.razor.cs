/*
 * Renders one floor message as a card with three grid columns: a linked preview, a details column
 * listing text overlays, and a delete button. OnParametersSet builds the details link from the
 * encoded message key before each render. BuildRenderTree then fills the columns through
 * RenderPreview, RenderDetails and RenderActions. Delete asks for confirmation in a modal dialog,
 * removes the message through the editor service and then tells the parent through OnItemDeleted.
 * Nothing renders while Item is null.
 */
using ZALNOTOR.UI.Components.Components.Controls.Svg;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using ZenroRo.FluentUI.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;
using Microsoft.FluentUI.AspNetCore.Components.Extensions;
using System.Linq;
using System.Threading.Tasks;
using Icons = Microsoft.FluentUI.AspNetCore.Components.Icons;

namespace ZALNOTOR.UI.Components.Components.Collections
{
    /// <summary>
    /// Collection msgs floorslides item component
    /// </summary>
    public class CollectionSlideFloorItem : ComponentBase
    {
        /// <summary>
        /// Set in OnParametersSet and read by the "View Details" anchor in RenderDetails, so it
        /// follows whichever Item was passed most recently.
        /// </summary>
        private string DetailsURL = default!;

        /// <summary>
        /// DesignCollectionEditorServiceV2
        /// </summary>
        [Inject]
        public IDesignCollectionEditorServiceV2 DesignCollectionEditorServiceV2 { get; set; } = default!;
        [Inject]
        private IEliteNavigationService EliteNavigationService { get; set; } = default!;
        [Inject]
        private NavigationManager Navigation { get; set; } = default!;
        [Inject]
        private IDialogService dialogService { get; set; } = default!;

        /// <summary>
        /// Gets or sets message
        /// </summary>
        [Parameter]
        public FloorMessageDTOV2 Item { get; set; } = default!;

        /// <summary>
        /// Gets or sets design
        /// </summary>
        [Parameter]
        public required DesignDTOV2 Design { get; set; }
        /// <summary>
        /// Gets or sets on item deleted
        /// </summary>
        [Parameter]
        public EventCallback<bool> OnItemDeleted { get; set; }
        /// <summary>
        /// Gets or sets the control
        /// </summary>
        [Parameter]
        public required ControlDTOV2 Control { get; set; }
        /// <summary>
        /// Gets or sets the screen height
        /// </summary>
        [Parameter]
        public int? ScreenHeight { get; set; }
        /// <summary>
        /// Gets or sets the screen width
        /// </summary>
        [Parameter]
        public int? ScreenWidth { get; set; }

        /// <inheritdoc/>
        protected override void OnParametersSet()
        {
            // Recomputed on every parameter update rather than once at initialization, so the link
            // stays correct when the parent hands the same component instance a different Item.
            DetailsURL = EliteNavigationService.GetAreaDetails("FloorSlides", DesignCollectionEditorServiceV2.EncodeDesignControlMessageKey(Item));
            base.OnParametersSet();
        }

        private async Task Delete()
        {
            // Modal and TrapFocus keep input inside the dialog until the user picks one of its two
            // buttons, labelled by PrimaryAction and SecondaryAction.
            var costParameters = new DialogParameters()
            {
                Title = $"Confirmation",
                PrimaryAction = "Ok",
                SecondaryAction = "Cancel",
                TrapFocus = true,
                Modal = true,
                PreventScroll = true
            };
            // ShowDialogAsync returns once the dialog is open; awaiting Result on the next line
            // waits for the user's choice.
            var costReference = await dialogService.ShowDialogAsync<ConfirmDialog>(new ConfirmModel($"Are you sure you want to delete this message?"), costParameters);
            var resultcost = await costReference.Result;
            // Only a non-cancelled result proceeds; choosing Cancel leaves the message in place
            // and the parent is never notified.
            if (!resultcost.Cancelled)
            {
                // The removal task is awaited, so OnItemDeleted fires only after the removal
                // finishes and the parent is told about the deletion once it is done.
                await DesignCollectionEditorServiceV2.RemoveMessagesAsync([(IDesignControlMessageCompositeKey)Item]);
                // The component does not hide itself; the parent receives true and decides how to
                // refresh its list.
                await OnItemDeleted.InvokeAsync(true);
            }
        }

        /// <inheritdoc/>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The fragments below dereference Item directly, so a null Item renders an empty
            // component.
            if (Item is null)
            {
                return;
            }

            // Sequence numbers are fixed literals so Blazor's diff can match frames between
            // renders; they must stay constant for each source position and never be computed.
            builder.OpenComponent<FluentCard>(0);
            builder.AddComponentParameter(1, "AreaRestricted", false);
            builder.AddComponentParameter(2, "Style", "cursor:pointer; height: min-content");
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(cardBuilder =>
            {
                cardBuilder.OpenComponent<FluentGrid>(4);
                cardBuilder.AddAttribute(5, "ChildContent", (RenderFragment)(gridBuilder =>
                {
                    gridBuilder.OpenComponent<FluentGridItem>(6);
                    // The widths 6, 4 and 2 add up to the grid's 12 columns, so preview, details
                    // and actions share one row.
                    gridBuilder.AddComponentParameter(7, "xs", (int?)6);
                    // The method group becomes a RenderFragment; each fragment has its own
                    // sequence space, which is why RenderPreview and the others start again at 0.
                    gridBuilder.AddAttribute(8, "ChildContent", (RenderFragment)RenderPreview);
                    gridBuilder.CloseComponent();

                    gridBuilder.OpenComponent<FluentGridItem>(9);
                    gridBuilder.AddComponentParameter(10, "xs", (int?)4);
                    gridBuilder.AddAttribute(11, "ChildContent", (RenderFragment)RenderDetails);
                    gridBuilder.CloseComponent();

                    gridBuilder.OpenComponent<FluentGridItem>(12);
                    gridBuilder.AddComponentParameter(13, "xs", (int?)2);
                    gridBuilder.AddAttribute(14, "ChildContent", (RenderFragment)RenderActions);
                    gridBuilder.CloseComponent();
                }));
                cardBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void RenderPreview(RenderTreeBuilder builder)
        {
            builder.OpenComponent<ECMErrorBoundary>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(boundaryBuilder =>
            {
                boundaryBuilder.OpenElement(2, "a");
                // Builds the same target as DetailsURL, but evaluates it at render time instead of
                // reading the stored field.
                boundaryBuilder.AddAttribute(3, "Href", EliteNavigationService.GetAreaDetails("FloorSlides", DesignCollectionEditorServiceV2.EncodeDesignControlMessageKey(Item)));

                boundaryBuilder.OpenComponent<FluentLabel>(4);
                boundaryBuilder.AddComponentParameter(5, "Typo", Typography.Header);
                boundaryBuilder.AddAttribute(6, "ChildContent", (RenderFragment)(labelBuilder =>
                {
                    labelBuilder.AddContent(7, "Floor Message - Floor ");
                    // Appends the floor name to the fixed header text.
                    labelBuilder.AddContent(8, Item.FloorNameCar0);
                }));
                boundaryBuilder.CloseComponent();

                // The viewer and media path appear only when the message has media; otherwise the
                // link holds just the header and the spacer.
                if (Item?.Media != null)
                {
                    boundaryBuilder.OpenElement(9, "div");
                    // Sets the container height in pixels, e.g. ScreenHeight 1080 gives
                    // "height:1080px;"; when ScreenHeight is null, the interpolation leaves the
                    // number empty.
                    boundaryBuilder.AddAttribute(10, "style", $"height:{ScreenHeight}px;");
                    boundaryBuilder.OpenComponent<SvgMessageViewer>(11);
                    boundaryBuilder.AddComponentParameter(12, "Design", Design);
                    boundaryBuilder.AddComponentParameter(13, "Control", Control);
                    // The viewer takes its message as MessageDTOV2, so Item is converted
                    // explicitly before being passed.
                    boundaryBuilder.AddComponentParameter(14, "Message", (MessageDTOV2)Item);
                    boundaryBuilder.AddComponentParameter(15, "ScreenHeight", ScreenHeight);
                    boundaryBuilder.AddComponentParameter(16, "ScreenWidth", ScreenWidth);
                    boundaryBuilder.CloseComponent();
                    boundaryBuilder.CloseElement();

                    boundaryBuilder.OpenComponent<FluentLabel>(17);
                    boundaryBuilder.AddComponentParameter(18, "Style", "font-size:xx-small;");
                    boundaryBuilder.AddComponentParameter(19, "Typo", Typography.Body);
                    boundaryBuilder.AddAttribute(20, "ChildContent", (RenderFragment)(labelBuilder =>
                    {
                        // Shows the media path in very small type beneath the preview.
                        labelBuilder.AddContent(21, Item.Media.MediaPath);
                    }));
                    boundaryBuilder.CloseComponent();
                }

                boundaryBuilder.OpenComponent<FluentSpacer>(22);
                boundaryBuilder.CloseComponent();
                // Closes the anchor opened at the top of the boundary, so the header, preview and
                // path are all part of one clickable link.
                boundaryBuilder.CloseElement();
            }));
            builder.CloseComponent();
        }

        private void RenderDetails(RenderTreeBuilder builder)
        {
            builder.OpenComponent<FluentAnchor>(0);
            builder.AddComponentParameter(1, "Href", DetailsURL);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(anchorBuilder =>
            {
                anchorBuilder.AddContent(3, "View Details");
            }));
            builder.CloseComponent();

            // The "Text Overlay" heading and the numbered list appear only when there is at least
            // one overlay text.
            if (Item.Text.Any())
            {
                builder.OpenComponent<FluentLabel>(4);
                builder.AddAttribute(5, "ChildContent", (RenderFragment)(labelBuilder =>
                {
                    labelBuilder.AddContent(6, "Text Overlay");
                }));
                builder.CloseComponent();

                // Select pairs each text with a 1-based position; for texts "Hello" and "Lobby"
                // the labels read "1. Hello" and "2. Lobby". The loop reuses sequence numbers 7 to
                // 11 for every entry, as Blazor expects for repeated content.
                foreach (var (text, index) in Item.Text.Select((t, i) => (t, i + 1)))
                {
                    builder.OpenComponent<FluentLabel>(7);
                    // pre keeps the overlay's line breaks and repeated spaces exactly as stored.
                    builder.AddComponentParameter(8, "Style", "white-space: pre");
                    builder.AddComponentParameter(9, "Typo", Typography.Body);
                    builder.AddAttribute(10, "ChildContent", (RenderFragment)(labelBuilder =>
                    {
                        labelBuilder.AddContent(11, $"{index}. {text}");
                    }));
                    builder.CloseComponent();
                }
            }
        }

        private void RenderActions(RenderTreeBuilder builder)
        {
            builder.OpenComponent<FluentStack>(0);
            builder.AddComponentParameter(1, "Orientation", Orientation.Horizontal);
            builder.AddComponentParameter(2, "VerticalAlignment", VerticalAlignment.Center);
            builder.AddComponentParameter(3, "HorizontalAlignment", HorizontalAlignment.Center);
            builder.AddComponentParameter(4, "Style", "height: 100%;");
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(stackBuilder =>
            {
                stackBuilder.OpenComponent<FluentButton>(6);
                stackBuilder.AddComponentParameter(7, "IconStart", (Icon)new Icons.Regular.Size20.Delete());
                stackBuilder.AddComponentParameter(8, "Appearance", (Appearance?)Appearance.Accent);
                // Passing this as receiver makes Blazor re-render this component after Delete
                // completes; the mouse event arguments are not used.
                stackBuilder.AddComponentParameter(9, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Delete));
                stackBuilder.AddAttribute(10, "ChildContent", (RenderFragment)(buttonBuilder =>
                {
                    buttonBuilder.AddContent(11, "Delete");
                }));
                stackBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
