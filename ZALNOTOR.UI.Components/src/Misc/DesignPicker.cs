/*
 * A dialog body that lets the user pick one design collection from those accepted by the dialog
 * model's filter, preview it, and return the choice. When parameters arrive, it loads the
 * collections and sorts them by last update. Uploads made through the embedded button then append
 * collections not yet listed, each marked as new. Choosing an option stores the list entry and
 * fetches the full design for the viewer. Select closes the dialog with a copy of the model
 * carrying the chosen UUID, and Cancel cancels it; all markup is built by hand through
 * RenderTreeBuilder.
 */
using System.Linq.Expressions;
using ZALNOTOR.UI.Components.Components.Collections;
using ZALNOTOR.UI.Components.Components.Controls;
using ZenroRo.Core.Tools;
using ZenroRo.Core.Tools.Abstractions;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;
using Icons = Microsoft.FluentUI.AspNetCore.Components.Icons;

namespace ZALNOTOR.UI.Components.Components.Misc;

public class DesignPicker : ComponentBase, IDialogContentComponent<DesignPickerModel>, IDisposable
{
	/// <summary>
	/// Assigned by the component reference capture in BuildBody whenever the viewer is rendered.
	/// </summary>
	private DesignViewerComponent _designViewerComponent = default!;

	/// <summary>
	/// The model for which validDesigns was last loaded, so a re-render with the same Content does
	/// not call the collection service again.
	/// </summary>
	public DesignPickerModel LastContent;

	/// <summary>
	/// Full design fetched in UpdateSelection for the selected entry; it stays null until the first
	/// fetch completes, and that null is what the viewer receives meanwhile.
	/// </summary>
	private DesignDTOV2 design;

	/// <summary>
	/// UUID bound to the listbox value; while it is null the Select button is disabled, and on save
	/// it becomes the returned model's DesignCollectionUUID.
	/// </summary>
	private string SelectedValue;

	/// <summary>
	/// Entry whose details are shown; when it is non-null, BuildBody renders the detail labels and
	/// viewer instead of the placeholder.
	/// </summary>
	private DesignListItem SelectedItem;

	[Inject]
    private IDesignCollectionServiceV2 designCollectionService { get; set; }

    [Inject]
    private IDesignCollectionEditorServiceV2 designService { get; set; }

    [Inject]
    public required IEliteNavigationService eliteNavigationService { get; set; }

    [Inject]
    IBrowserTimeProvider BrowserTimeProvider { get; set; }


    /// <summary>
    /// Filtered entries shown in the listbox; the initial load is ordered oldest first by
    /// UpdatedUTC, while uploaded entries are appended at the end unsorted.
    /// </summary>
    List<DesignListItem> validDesigns = new();


    [CascadingParameter]
    public FluentDialog Dialog { get; set; } = default!;

    [Parameter]
    public DesignPickerModel Content { get; set; } = default!;

    /// <summary>
    /// Rebuilds the whole list only for a non-null Content that differs from LastContent, so any
    /// isNew flags from earlier uploads are lost on a reload.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        if (Content is not null && Content != LastContent)
        {
            var designs = await designCollectionService.GetDesignCollectionsAsync();

            validDesigns = designs
                .Where(e => Content.filter(e))
                .Select(x => new DesignListItem(x, false))
                .OrderBy(d => d.design.UpdatedUTC)
                .ToList();
            LastContent = Content;

        }
        await base.OnParametersSetAsync();
    }

    /// <summary>
    /// Called when an upload finishes: it refetches and filters, then appends only collections
    /// whose UUID was not listed before. For example, with A and B listed and the service returning
    /// A, B and C, only C is appended with isNew true.
    /// </summary>
    async Task NewDesignsAvailable()
    {
        var designs = (await designCollectionService.GetDesignCollectionsAsync()).Where(e => Content.filter(e))
                .ToList();

        // The UUID snapshot is taken before AddRange, so the later checks against it pick out just
        // the entries appended in this call.
        var oldDesigns = validDesigns.Select(x => x.design.DesignCollectionUUID).ToList();

        validDesigns
            .AddRange(designs.Where(x => !oldDesigns.Contains(x.DesignCollectionUUID))
            .Select(x => new DesignListItem(x, true)));

        // Selection moves automatically only when exactly one entry was appended; if the upload
        // added C and D, the current selection is left as it was.
        if (validDesigns.Where(x => !oldDesigns.Contains(x.design.DesignCollectionUUID)).Count() == 1)
        {
            SelectedItem = validDesigns.Where(x => !oldDesigns.Contains(x.design.DesignCollectionUUID))
                .SingleOrDefault() ?? SelectedItem;

            if (SelectedItem != null)
            {
                SelectedValue = SelectedItem.design.DesignCollectionUUID;
            }
        }
        await InvokeAsync(StateHasChanged);
    }

    public void Dispose()
    {
    }

    /// <summary>
    /// The with expression copies Content with the selected UUID, and Content itself is left
    /// unchanged.
    /// </summary>
    private async Task SaveAsync()
    {
        await Dialog.CloseAsync<DesignPickerModel>(Content with { DesignCollectionUUID = SelectedValue });
    }

    private async Task CancelAsync()
    {
        await Dialog.CancelAsync();
    }


    private int? progressPercent ;
    private string progressTitle;

    /// <summary>
    /// Raised by the listbox when an option is chosen; SelectedValue is updated separately through
    /// ValueChanged, and here only the entry and its full design are set.
    /// </summary>
    private async Task UpdateSelection(DesignListItem input)
    {
        SelectedItem = input;

        design = await designService.GetDesignAsync(SelectedItem.design.DesignCollectionUUID);
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Sequence numbers are literal and unique across this method and the fragments it calls,
    /// because Blazor diffs by sequence number; new markup needs unused numbers rather than
    /// renumbering.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FluentDialogBody>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)BuildBody);
        builder.CloseComponent();

        builder.OpenComponent<FluentDialogFooter>(80);
        builder.AddAttribute(81, "ChildContent", (RenderFragment)BuildFooter);
        builder.CloseComponent();
    }

    /// <summary>
    /// Shows the upload area, then the listbox bound two-way to both SelectedValue and
    /// SelectedItem. After that it shows either the selected entry's details and viewer or a
    /// placeholder label.
    /// </summary>
    private void BuildBody(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FluentStack>(2);
        builder.AddComponentParameter(3, "Orientation", Orientation.Vertical);
        builder.AddComponentParameter(4, "HorizontalAlignment", HorizontalAlignment.Center);
        builder.AddComponentParameter(5, "VerticalAlignment", VerticalAlignment.Center);
        builder.AddAttribute(6, "ChildContent", (RenderFragment)BuildUploadArea);
        builder.CloseComponent();

        builder.OpenComponent<FluentListbox<DesignListItem>>(26);
        builder.AddComponentParameter(27, "Label", "Select a Design");
        builder.AddComponentParameter(28, "Items", (IEnumerable<DesignListItem>)validDesigns);
        builder.AddComponentParameter(29, "Height", "150px");
        builder.AddComponentParameter(30, "OptionValue", (Func<DesignListItem, string>)(d => d.design.DesignCollectionUUID));
        builder.AddComponentParameter(31, "SelectedOptionChanged", EventCallback.Factory.Create<DesignListItem>(this, UpdateSelection));
        builder.AddComponentParameter(32, "Value", SelectedValue);
        builder.AddComponentParameter(33, "ValueChanged", EventCallback.Factory.Create<string>(this, value => SelectedValue = value));
        builder.AddComponentParameter(34, "ValueExpression", (Expression<Func<string>>)(() => SelectedValue));
        builder.AddComponentParameter(35, "Item", SelectedItem);
        builder.AddComponentParameter(36, "ItemChanged", EventCallback.Factory.Create<DesignListItem>(this, value => SelectedItem = value));
        // Each option's content is produced by BuildOption for that item.
        builder.AddAttribute(37, "OptionTemplate", (RenderFragment<DesignListItem>)(item => optionBuilder => BuildOption(optionBuilder, item)));
        builder.CloseComponent();

        if (SelectedItem is not null)
        {
            builder.OpenElement(47, "div");

            builder.OpenComponent<FluentLabel>(48);
            builder.AddAttribute(49, "ChildContent", (RenderFragment)(label =>
            {
                label.AddContent(50, "Name: ");
                label.AddContent(51, SelectedItem.design.DesignCollectionName);
            }));
            builder.CloseComponent();

            builder.OpenComponent<FluentLabel>(53);
            builder.AddAttribute(54, "ChildContent", (RenderFragment)(label =>
            {
                label.AddContent(55, "Code: ");
                label.AddContent(56, SelectedItem.design.DesignCollectionCode);
            }));
            builder.CloseComponent();

            builder.OpenComponent<FluentLabel>(58);
            builder.AddAttribute(59, "ChildContent", (RenderFragment)(label =>
            {
                label.AddContent(60, "Resolution: ");
                label.AddContent(61, SelectedItem.design.DesignCollectionResolution.Width);
                label.AddContent(62, " x ");
                label.AddContent(63, SelectedItem.design.DesignCollectionResolution.Height);
            }));
            builder.CloseComponent();

            builder.OpenComponent<FluentLabel>(65);
            builder.AddAttribute(66, "ChildContent", (RenderFragment)(label =>
            {
                label.AddContent(67, "Device Count: ");
                // DeviceUUIDs.Count is read from the list entry, not from the fetched design.
                label.AddContent(68, SelectedItem.design.DeviceUUIDs.Count);
            }));
            builder.CloseComponent();

            // The viewer sits inside ECMErrorBoundary and gets the fetched design with selection
            // turned off.
            builder.OpenComponent<ECMErrorBoundary>(70);
            builder.AddAttribute(71, "ChildContent", (RenderFragment)(boundary =>
            {
                boundary.OpenComponent<DesignViewerComponent>(72);
                boundary.AddComponentParameter(73, "Design", design);
                boundary.AddComponentParameter(74, "EnableSelection", false);
                boundary.AddComponentReferenceCapture(75, component => _designViewerComponent = (DesignViewerComponent)component);
                boundary.CloseComponent();
            }));
            builder.CloseComponent();

            builder.CloseElement();
            // The early return keeps the "No Design Selected" label from rendering under the
            // details.
            return;
        }

        builder.OpenComponent<FluentLabel>(76);
        builder.AddAttribute(77, "ChildContent", (RenderFragment)(label => label.AddContent(78, "No Design Selected")));
        builder.CloseComponent();
    }

    /// <summary>
    /// Progress values are bound two-way with the upload button. The bar shows only when
    /// progressPercent is above zero; a null value compares as false, so it is hidden before any
    /// upload.
    /// </summary>
    private void BuildUploadArea(RenderTreeBuilder builder)
    {
        builder.OpenComponent<UploadCollectionsButton>(7);
        builder.AddComponentParameter(8, "OnComplete", EventCallback.Factory.Create(this, NewDesignsAvailable));
        // The int argument is ignored; each progress report just triggers a re-render so the bar
        // and title update.
        builder.AddComponentParameter(9, "OnProgressChange", EventCallback.Factory.Create<int>(this, StateHasChanged));
        builder.AddComponentParameter(10, "progressPercent", progressPercent);
        builder.AddComponentParameter(11, "progressPercentChanged", EventCallback.Factory.Create<int?>(this, value => progressPercent = value));
        builder.AddComponentParameter(12, "progressTitle", progressTitle);
        builder.AddComponentParameter(13, "progressTitleChanged", EventCallback.Factory.Create<string>(this, value => progressTitle = value));
        builder.CloseComponent();

        builder.OpenComponent<FluentProgress>(15);
        builder.AddComponentParameter(16, "Min", (int?)0);
        builder.AddComponentParameter(17, "Max", (int?)100);
        builder.AddComponentParameter(18, "Visible", progressPercent > 0);
        builder.AddComponentParameter(19, "Value", progressPercent);
        builder.CloseComponent();

        builder.OpenComponent<FluentLabel>(21);
        builder.AddComponentParameter(22, "Alignment", (HorizontalAlignment?)HorizontalAlignment.Center);
        builder.AddAttribute(23, "ChildContent", (RenderFragment)(label => label.AddContent(24, progressTitle)));
        builder.CloseComponent();
    }

    /// <summary>
    /// Uploaded entries get a warning-colored New icon before the label. The label joins the name
    /// with the local edit time, so an entry named Lobby updated at 09:05 local time on 14 March
    /// reads "Lobby Edited 03/14 09:05".
    /// </summary>
    private void BuildOption(RenderTreeBuilder builder, DesignListItem item)
    {
        builder.OpenComponent<FluentStack>(38);
        builder.AddComponentParameter(39, "Orientation", Orientation.Horizontal);
        builder.AddAttribute(40, "ChildContent", (RenderFragment)(content =>
        {
            if (item.isNew)
            {
                content.OpenComponent<FluentIcon<Icons.Regular.Size16.New>>(41);
                content.AddComponentParameter(42, "Color", (Color?)Color.Warning);
                content.AddComponentParameter(43, "Value", new Icons.Regular.Size16.New());
                content.CloseComponent();
            }

            content.OpenComponent<FluentLabel>(44);
            content.AddAttribute(45, "ChildContent", (RenderFragment)(label =>
                label.AddContent(46, item.design.DesignCollectionName + " Edited " + BrowserTimeProvider.UTCToLocalDateTime(item.design.UpdatedUTC).ToString("MM/dd HH:mm"))));
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Select stays disabled until SelectedValue is set, either by the listbox or by the
    /// single-upload auto-selection.
    /// </summary>
    private void BuildFooter(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FluentButton>(82);
        builder.AddComponentParameter(83, "Appearance", (Appearance?)Appearance.Accent);
        builder.AddComponentParameter(84, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
        builder.AddComponentParameter(85, "Disabled", SelectedValue == null);
        builder.AddAttribute(86, "ChildContent", (RenderFragment)(button => button.AddContent(87, "Select")));
        builder.CloseComponent();

        builder.OpenComponent<FluentButton>(89);
        builder.AddComponentParameter(90, "Appearance", (Appearance?)Appearance.Neutral);
        builder.AddComponentParameter(91, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelAsync));
        builder.AddAttribute(92, "ChildContent", (RenderFragment)(button => button.AddContent(93, "Cancel")));
        builder.CloseComponent();
    }

    /// <summary>
    /// Pairs a collection with a flag marking entries appended after an upload; as a record, two
    /// entries are equal only when both the DTO and the flag are equal.
    /// </summary>
    private record DesignListItem(DesignCollectionDTOV2 design, bool isNew);
}
