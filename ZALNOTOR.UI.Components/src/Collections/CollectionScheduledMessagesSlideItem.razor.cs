/*
 * Renders one scheduled message as a clickable card for a collection's slide list, or a "Could not
 * retrieve message" card when no item is given. When a different item arrives as a parameter, the
 * component works out a display type label and a details URL once and caches both in fields.
 * BuildRenderTree lays out a three-column grid and hands each column to its own render method:
 * preview, details and actions. The delete action asks for confirmation through a dialog, removes
 * the message through the editor service and then tells the parent through OnItemDeleted.
 */
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;
using ZenroRo.FluentUI.Common;
using ZALNOTOR.UI.Components.Components.Controls.Svg;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;

namespace ZALNOTOR.UI.Components.Components.Collections;
public class CollectionSlideItem : ComponentBase
{
    private string TypeName { get; set; } = "";
    [Inject]
    private IDialogService? dialogService { get; set; }
    [Inject]
    public IDesignCollectionServiceV2? designCollectionServiceV2 { get; set; }
    [Inject]
    public IDesignCollectionEditorServiceV2? designCollectionEditorServiceV2 { get; set; }
    [Inject]
    public IEliteNavigationService? eliteNavigationService { get; set; }
    [Inject]
    private IEliteNavigationService? navigationService { get; set; }
    [Inject]
    private NavigationManager? Navigation { get; set; }
    
    [Parameter]
    public ScheduledMessageDTOV2? Item { get; set; }
    [Parameter]
    public required DesignDTOV2 Design { get; set; }
    [Parameter]
    public required ControlDTOV2 Control { get; set; }
    [Parameter]
    public int? ScreenHeight { get; set; }
    [Parameter]
    public int? ScreenWidth { get; set; }
    [Parameter]
    public EventCallback<bool> OnItemDeleted { get; set; }

    /// <summary>
    /// Holds the item seen on the last parameter pass, so TypeName and DetailsURL are rebuilt only
    /// when the Item parameter changes rather than on every render.
    /// </summary>
    private ScheduledMessageDTOV2? lastItem;
    private string DetailsURL = string.Empty;
    protected override async Task OnParametersSetAsync()
    {
        // On the first pass lastItem is null, so any non-null Item runs this block.
        if (lastItem != Item)
        {
            lastItem = Item;
            // Any DisplayElementType not listed here falls to the default arm and is labelled
            // "Text".
            TypeName = Item!.DisplayElementType switch
            {
                DisplayElementTypes.Video => "Video",
                DisplayElementTypes.Image => "Image",
                DisplayElementTypes.Interactive => "Interactive",
                DisplayElementTypes.Stream => "Stream",
                _ => "Text",
            };
            // The message is encoded into a key, and that key becomes a "Slides" area URL; the
            // same URL serves the preview link and the "View Details" anchor.
            DetailsURL = navigationService!.GetAreaDetails("Slides", this.designCollectionEditorServiceV2!.EncodeDesignControlMessageKey(Item!));
        }
        await base.OnParametersSetAsync();
    }
    /// <summary>
    /// Shows a modal confirmation and acts only when it is not cancelled; cancelling leaves the
    /// message and the parent untouched.
    /// </summary>
    private async Task Delete()
    {
        var parameters = new DialogParameters()
        {
            Title = "Confirmation",
            PrimaryAction = "Ok",
            SecondaryAction = "Cancel",
            TrapFocus = true,
            Modal = true,
            PreventScroll = true
        };
        var model = new ConfirmModel("Are you sure you want to delete this message?");
        var dialogInstance = await dialogService!.ShowDialogAsync<ConfirmDialog>(model, parameters);
        var result = await dialogInstance.Result;
        if (!result.Cancelled)
        {
            // Removes just this message, passed as a one-element collection, before the parent is
            // told, so the parent sees the removal done.
            await this.designCollectionEditorServiceV2!.RemoveMessagesAsync([Item!]);
            // Passes true to the parent; any refresh of the list is up to the parent.
            await OnItemDeleted.InvokeAsync(true);
        }
    }

    /// <summary>
    /// Returns false as soon as one period ends after the current UTC time, and true only when
    /// every period has ended. An empty period list also gives true. For example, with periods
    /// ending yesterday and tomorrow, the second one returns false.
    /// </summary>
    private bool IsScheduleExpired()
    {
        var now = DateTime.UtcNow;
        foreach (var schedule in Item!.RunningSchedule!.SchedulePeriods!)
        {
            if (schedule.EndDate > now)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// With an item, the card holds a grid of three items sized xs 3, 6 and 2. The sequence numbers
    /// are fixed literals so Blazor's diff can match frames between renders, and the null branch
    /// uses its own range, 66 to 70.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Item != null)
        {
            builder.OpenComponent<FluentCard>(0);
            builder.AddComponentParameter(1, "Style", "cursor:pointer;");
            builder.AddAttribute(2, "ChildContent", new RenderFragment(card =>
            {
                card.OpenComponent<FluentGrid>(3);
                card.AddAttribute(4, "ChildContent", new RenderFragment(grid =>
                {
                    grid.OpenComponent<FluentGridItem>(5);
                    grid.AddComponentParameter(6, "xs", 3);
                    grid.AddAttribute(7, "ChildContent", new RenderFragment(RenderPreview));
                    grid.CloseComponent();

                    grid.OpenComponent<FluentGridItem>(33);
                    grid.AddComponentParameter(34, "xs", 6);
                    grid.AddAttribute(35, "ChildContent", new RenderFragment(RenderDetails));
                    grid.CloseComponent();

                    grid.OpenComponent<FluentGridItem>(51);
                    grid.AddComponentParameter(52, "xs", 2);
                    grid.AddAttribute(53, "ChildContent", new RenderFragment(RenderActions));
                    grid.CloseComponent();
                }));
                card.CloseComponent();
            }));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<FluentCard>(66);
            builder.AddAttribute(67, "ChildContent", new RenderFragment(card =>
            {
                card.OpenComponent<FluentLabel>(68);
                card.AddAttribute(69, "ChildContent", new RenderFragment(label => label.AddContent(70, "Could not retrieve message")));
                card.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }

    private void RenderPreview(RenderTreeBuilder builder)
    {
        // The whole preview sits inside ECMErrorBoundary, with the link, the SVG viewer and the
        // type label as its content.
        builder.OpenComponent<ECMErrorBoundary>(8);
        builder.AddAttribute(9, "ChildContent", new RenderFragment(boundary =>
        {
            boundary.OpenElement(10, "a");
            boundary.AddAttribute(11, "Href", DetailsURL);

            boundary.OpenComponent<FluentLabel>(12);
            boundary.AddComponentParameter(13, "Style", "display: inline; white-space: nowrap; ");
            boundary.AddComponentParameter(14, "Typo", Typography.Subject);
            // Shows the media path when the message has media, and otherwise falls back to the
            // type label, such as "Video".
            boundary.AddAttribute(15, "ChildContent", new RenderFragment(label => label.AddContent(16, Item!.Media?.MediaPath ?? TypeName)));
            boundary.CloseComponent();

            boundary.OpenElement(18, "div");
            // The wrapper height follows ScreenHeight in pixels; when ScreenHeight is null the
            // interpolation produces "height:px;".
            boundary.AddAttribute(19, "style", $"height:{ScreenHeight}px;");
            boundary.OpenComponent<SvgMessageViewer>(20);
            boundary.AddComponentParameter(21, "Design", Design);
            boundary.AddComponentParameter(22, "Control", Control);
            // The viewer takes a MessageDTOV2, so the scheduled message is cast explicitly before
            // it is passed.
            boundary.AddComponentParameter(23, "Message", (MessageDTOV2)Item!);
            boundary.AddComponentParameter(24, "ScreenHeight", ScreenHeight);
            boundary.AddComponentParameter(25, "ScreenWidth", ScreenWidth);
            boundary.CloseComponent();
            boundary.CloseElement();

            boundary.OpenComponent<FluentLabel>(27);
            boundary.AddComponentParameter(28, "Style", "font-size:xx-small;");
            boundary.AddComponentParameter(29, "Typo", Typography.Body);
            boundary.AddAttribute(30, "ChildContent", new RenderFragment(label => label.AddContent(31, TypeName)));
            boundary.CloseComponent();

            boundary.CloseElement();
        }));
        builder.CloseComponent();
    }

    private void RenderDetails(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FluentStack>(36);
        builder.AddComponentParameter(37, "Orientation", Orientation.Horizontal);
        builder.AddComponentParameter(38, "VerticalAlignment", VerticalAlignment.Center);
        builder.AddComponentParameter(39, "Style", "height: 100%;");
        builder.AddAttribute(40, "ChildContent", new RenderFragment(stack =>
        {
            stack.OpenComponent<FluentAnchor>(41);
            stack.AddComponentParameter(42, "Href", DetailsURL);
            stack.AddAttribute(43, "ChildContent", new RenderFragment(anchor => anchor.AddContent(44, "View Details")));
            stack.CloseComponent();

            stack.OpenComponent<FluentLabel>(46);
            stack.AddComponentParameter(47, "Typo", Typography.Body);
            // Shows the running schedule's periods as readable text.
            stack.AddAttribute(48, "ChildContent", new RenderFragment(label => label.AddContent(49, Item!.RunningSchedule.PeriodsToHumanDescription())));
            stack.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderActions(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FluentStack>(54);
        builder.AddComponentParameter(55, "Orientation", Orientation.Horizontal);
        builder.AddComponentParameter(56, "VerticalAlignment", VerticalAlignment.Center);
        builder.AddComponentParameter(57, "HorizontalAlignment", HorizontalAlignment.Center);
        builder.AddComponentParameter(58, "Style", "height: 100%;");
        builder.AddAttribute(59, "ChildContent", new RenderFragment(stack =>
        {
            stack.OpenComponent<FluentButton>(60);
            stack.AddComponentParameter(61, "Appearance", Appearance.Accent);
            stack.AddComponentParameter(62, "IconStart", new Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size16.Delete());
            // Creating the callback with this as receiver makes the component re-render after the
            // async Delete finishes.
            stack.AddComponentParameter(63, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Delete));
            stack.AddAttribute(64, "ChildContent", new RenderFragment(button => button.AddContent(65, "Delete")));
            stack.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
