/*
 * Shows a dialog that gathers the fields for a new network range, checks the address pair, turns
 * the port choice into a port array and creates the range through the range service.
 * OnInitializedAsync copies the incoming Content into a mutable model and builds an EditContext
 * whose validation requests run ValidateForm, which writes into a message store shared with
 * SaveAsync. SaveAsync relies on that context and store, so it only works after initialization. It
 * validates, blanks the addresses for local ranges, works out the ports, creates the range and
 * closes the dialog with the created result. BuildRenderTree draws the header, the form, the
 * Create and Cancel buttons and an info popover whose visibility is held in _popVisible.
 */
using ZenroRo.Elite.TotalClient.Abstractions.Networks;
using ZenroRo.Elite.TotalClient.Abstractions.ScannerV2;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;

using System.Linq.Expressions;
using Icons = Microsoft.FluentUI.AspNetCore.Components.Icons;

namespace ZALNOTOR.UI.Components.Components.Networks.Dialogs;

/// <summary>
/// Implements IDialogContentComponent&lt;NetworkRangeDTOV2&gt;, so the dialog hands the DTO in
/// through Content and gets one back through CloseAsync.
/// </summary>
public class NetworkAddDialog :
    ComponentBase,
    IDialogContentComponent<NetworkRangeDTOV2>,
    IAsyncDisposable
{
    #region ServiceInjection
    /// <summary>
    /// Used only in SaveAsync, to create the range from the form values.
    /// </summary>
    [Inject]
    private INetworkRangeServiceV2 _networkRangeService { get; set; } = default!;

    /// <summary>
    /// Used only by ValidateForm, to check each address and to expand the start to end range.
    /// </summary>
    [Inject]
    private INetworkAddressServiceV2 _networkAddressService { get; set; } = default!;

    /// <summary>
    /// Supplies the port list when default ports are switched on.
    /// </summary>
    [Inject]
    private IScanningServiceV2 _scanningService { get; set; } = default!;
    #endregion

    #region Parameters
    /// <summary>
    /// Seeds the form model at start-up; after a successful save it is replaced by the created
    /// range, which is then passed to CloseAsync.
    /// </summary>
    [Parameter]
    public NetworkRangeDTOV2 Content { get; set; } = default!;
    /// <summary>
    /// Cascaded from the hosting dialog; the header reads its title from here, and the save and
    /// cancel paths close it.
    /// </summary>
    [CascadingParameter]
    public FluentDialog Dialog { get; set; } = default!;
    #endregion

    #region Variables
    /// <summary>
    /// Created in OnInitializedAsync and passed to the EditForm, so the form runs the ValidateForm
    /// handler registered on this same context.
    /// </summary>
    private EditContext editContext = default!;
    /// <summary>
    /// Bound to editContext, so its messages show in the ValidationSummary and in the field
    /// messages; both ValidateForm and SaveAsync add to it.
    /// </summary>
    private ValidationMessageStore messageStore = default!;
    /// <summary>
    /// Drives the info popover; the icon click flips it and the popover's OpenChanged sets it.
    /// </summary>
    private bool _popVisible;
    #endregion

    #region Form Model
    /// <summary>
    /// OnInitializedAsync always assigns a fresh model built from Content, replacing whatever this
    /// held before.
    /// </summary>
    [SupplyParameterFromForm]
    private NetworkRangeMutable Model
    { get; set; } = default!;
    #endregion

    #region Lifecycle Methods
    protected override async Task OnInitializedAsync()
    {
        // The model must exist before the EditContext, because the context wraps this very
        // instance and ValidateForm reads it back through editContext.Model.
        Model = new NetworkRangeMutable(Content);
        editContext = new EditContext(Model);
        editContext.OnValidationRequested +=
            (sender, eventArgs) => ValidateForm(sender as EditContext);
        // The store is created after the context it is bound to; every Validate call then reaches
        // ValidateForm through the handler above.
        messageStore = new(editContext);

        await base.OnInitializedAsync();
    }

    /// <summary>
    /// Runs on each validation request. It clears this component's messages, then checks a
    /// non-local range in this order: start address, end address, and, only if both pass, that the
    /// range between them is not empty. A local range adds no messages at all.
    /// </summary>
    private void ValidateForm(EditContext editContext)
    {
        ArgumentNullException.ThrowIfNull(editContext, nameof(editContext));

        ValidationMessageStore validationMessageStore = messageStore;

        ArgumentNullException.ThrowIfNull(validationMessageStore, nameof(validationMessageStore));

        // Clearing first drops stale messages, including an "Invalid port list" left by an earlier
        // SaveAsync, so only current problems remain.
        validationMessageStore.Clear();
        NetworkRangeMutable model =
            editContext.Model as NetworkRangeMutable
            ?? throw new ArgumentNullException();

        // Local ranges skip every address check, since SaveAsync blanks both addresses for them
        // anyway.
        if (!model.NewLocalNet)
        {
            bool startGoodIP = true;
            bool endGoodIP = true;

            // Null, empty or whitespace input is refused without calling the service; anything
            // else must pass IPAddressIsValid.
            if (string.IsNullOrWhiteSpace(model.NewStart) || !_networkAddressService.IPAddressIsValid(model.NewStart))
            {
                startGoodIP = false;
                validationMessageStore.Add(() => model.NewStart, $"Invalid IP Address.");
            }

            if (string.IsNullOrWhiteSpace(model.NewEnd) || !_networkAddressService.IPAddressIsValid(model.NewEnd))
            {
                endGoodIP = false;
                validationMessageStore.Add(() => model.NewEnd, $"Invalid IP Address.");
            }

            // The range query only runs when both addresses passed, so the service never gets an
            // address already refused.
            if (startGoodIP && endGoodIP)
            {
                try
                {
                    // Any stops at the first address, so the range need not be expanded fully; an
                    // empty sequence is reported on the start field.
                    bool hasAddresses =
                        _networkAddressService.GetIPAddressRangeBetweenAddresses(model.NewStart, model.NewEnd)
                            .Any();
                    if (!hasAddresses)
                    {
                        validationMessageStore.Add(() => model.NewStart, $"Invalid IP Start is before end.");
                    }
                }
                catch (Exception ex)
                {
                    // An exception from the range query becomes a message on the start field
                    // instead of escaping the validation handler.
                    validationMessageStore.Add(() => model.NewStart, ex.Message);
                }
            }
        }

        // Tells the form to re-render, so the summary and the field messages pick up the new
        // state.
        editContext.NotifyValidationStateChanged();
    }

    /// <summary>
    /// Nothing is released here; the handler added in OnInitializedAsync stays on the context.
    /// </summary>
    public ValueTask DisposeAsync() => ValueTask.CompletedTask;
    #endregion

    #region Button Handlers
    /// <summary>
    /// Runs from the Create button. Steps: validate, blank the addresses for local ranges, work out
    /// the ports, create the range, close the dialog. Any failure before the close leaves the
    /// dialog open.
    /// </summary>
    private async Task SaveAsync()
    {
        // Validate
        if (!editContext.Validate())
        {
            // Returning here keeps the dialog open with the messages set by ValidateForm and the
            // data annotations.
            return;
        }

        if (Model.NewLocalNet)
        {
            // A local range is stored with empty start and end addresses, whatever the disabled
            // fields still hold.
            Model.NewStart = string.Empty;
            Model.NewEnd = string.Empty;
        }

        // Stays empty when ports are manual but the field is blank or whitespace.
        ushort[] tempPorts = [];
        if (!string.IsNullOrWhiteSpace(Model.NewRange) && !Model.NewAutoPorts)
        {
            // Manual ports are a comma-separated list, so "22,80,443" becomes [22, 80, 443].
            // ushort.Parse accepts leading and trailing spaces, so "22, 80" gives the same values
            // as "22,80". A list that does not parse is refused with a message.
            if (Model.NewRange.Split(",").Any(x => !ushort.TryParse(x, out _)))
            {
                // A message added here survives only until the next Validate call, which clears
                // the store.
                messageStore.Add(() => Model.NewRange, "Invalid port list.");
                // Without this call the new message would not be shown until something else
                // re-rendered the form.
                editContext.NotifyValidationStateChanged();
                return;
            }
            // This second parse cannot throw, since every part passed TryParse; "22,,80" never
            // gets here, because its empty middle part fails TryParse.
            tempPorts = Model.NewRange.Split(",").Select(x => ushort.Parse(x)).ToArray();
        }
        else if (Model.NewAutoPorts)
        {
            // Default ports ignore any text left in the manual ports field.
            tempPorts = _scanningService.GetDefaultPorts();
        }

		// The callback fills the new DTO; null notes and null addresses become empty strings,
		// while code and name are passed as they are. CancellationToken.None means closing the
		// dialog does not cancel the call.
		Content =
            await _networkRangeService.CreateNetworkRangeAsync(
                x =>
                {
                    x.NetworkRangeNotes = Model.NewNotes ?? string.Empty;
                    x.AutoSenseLocalNetork = Model.NewLocalNet;
                    x.ScanPorts = tempPorts;
                    x.UseDefaultPorts = Model.NewAutoPorts;
                    x.IncludedInAutoScanning = Model.NewAutoScan;
                    x.IPAddressStartScan = Model.NewStart ?? string.Empty;
                    x.IPAddressEndScan = Model.NewEnd ?? string.Empty;
                    x.NetworkRangeCode = Model.NewCode;
                    x.NetworkRangeName = Model.NewName;
                },
                CancellationToken.None);

        // If CreateNetworkRangeAsync throws, this line is not reached and the dialog stays open.
        await Dialog.CloseAsync(Content);
    }

    /// <summary>
    /// Closes the dialog as cancelled, so the opener gets no created range.
    /// </summary>
    private async Task CancelAsync() => await Dialog.CancelAsync();
    #endregion

    #region Layout
    /// <summary>
    /// Sequence numbers are fixed literals, unique and rising in source order, which Blazor's
    /// diffing relies on; new elements need fresh numbers, not reused ones.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Header
        builder.OpenComponent<FluentDialogHeader>(0);
        builder.AddComponentParameter(1, "ShowDismiss", (bool?)true);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(header =>
        {
            header.OpenComponent<FluentStack>(3);
            header.AddComponentParameter(4, "Orientation", Orientation.Horizontal);
            header.AddAttribute(5, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<FluentIcon<Icons.Regular.Size24.Settings>>(6);
                stack.AddComponentParameter(7, "Value", new Icons.Regular.Size24.Settings());
                stack.CloseComponent();

                stack.OpenComponent<FluentLabel>(8);
                stack.AddComponentParameter(9, "Typo", Typography.PaneHeader);
                stack.AddAttribute(10, "ChildContent", (RenderFragment)(label =>
                {
                    // The title comes from the parameters used to open the dialog, not from
                    // Content.
                    label.AddContent(11, Dialog.Instance.Parameters.Title);
                }));
                stack.CloseComponent();
            }));
            header.CloseComponent();
        }));
        builder.CloseComponent();

        // Body
        builder.OpenComponent<FluentDialogBody>(12);
        builder.AddAttribute(13, "ChildContent", (RenderFragment)(body =>
        {
            body.OpenComponent<EditForm>(14);
            // Passing the context instead of the model keeps the form on the instance that has
            // ValidateForm attached.
            body.AddComponentParameter(15, "EditContext", editContext);
            body.AddAttribute(16, "ChildContent", (RenderFragment<EditContext>)(context => form =>
            {
                // Adds attribute-based checks on the model, reported next to the messages
                // ValidateForm writes.
                form.OpenComponent<DataAnnotationsValidator>(17);
                form.CloseComponent();

                form.OpenComponent<ValidationSummary>(18);
                form.CloseComponent();

                form.OpenComponent<FluentGrid>(19);
                form.AddAttribute(20, "ChildContent", (RenderFragment)(grid =>
                {
                    // Range name
                    grid.OpenComponent<FluentGridItem>(21);
                    // Full width on small screens; from md up the name takes 8 of 12 columns and
                    // the code takes the other 4.
                    grid.AddComponentParameter(22, "xs", (int?)12);
                    grid.AddComponentParameter(23, "md", (int?)8);
                    grid.AddAttribute(24, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<FluentTextField>(25);
                        item.AddComponentParameter(26, "Label", "Range Name: ");
                        item.AddComponentParameter(27, "Style", "width: 100%;");
                        item.AddComponentParameter(28, "Value", Model.NewName);
                        item.AddComponentParameter(29, "ValueChanged",
                            EventCallback.Factory.Create<string>(this, value => { Model.NewName = value; }));
                        // ValueExpression ties the field to Model.NewName, so messages stored
                        // under that property show beside it.
                        item.AddComponentParameter(30, "ValueExpression", (Expression<Func<string>>)(() => Model.NewName));
                        item.CloseComponent();

                        item.OpenComponent<FluentValidationMessage<string>>(31);
                        item.AddComponentParameter(32, "For", (Expression<Func<string>>)(() => Model.NewName));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    // Range code
                    grid.OpenComponent<FluentGridItem>(33);
                    grid.AddComponentParameter(34, "xs", (int?)12);
                    grid.AddComponentParameter(35, "md", (int?)4);
                    grid.AddAttribute(36, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<FluentTextField>(37);
                        item.AddComponentParameter(38, "Label", "Range Code: ");
                        item.AddComponentParameter(39, "Style", "width: 100%;");
                        item.AddComponentParameter(40, "Value", Model.NewCode);
                        item.AddComponentParameter(41, "ValueChanged",
                            EventCallback.Factory.Create<string>(this, value => { Model.NewCode = value; }));
                        item.AddComponentParameter(42, "ValueExpression", (Expression<Func<string>>)(() => Model.NewCode));
                        item.CloseComponent();

                        item.OpenComponent<FluentValidationMessage<string>>(43);
                        item.AddComponentParameter(44, "For", (Expression<Func<string>>)(() => Model.NewCode));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    // Range notes
                    grid.OpenComponent<FluentGridItem>(45);
                    grid.AddComponentParameter(46, "xs", (int?)12);
                    grid.AddAttribute(47, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<FluentTextArea>(48);
                        item.AddComponentParameter(49, "Label", "Range Notes: ");
                        item.AddComponentParameter(50, "Style", "width: 100%;");
                        item.AddComponentParameter(51, "Value", Model.NewNotes);
                        item.AddComponentParameter(52, "ValueChanged",
                            EventCallback.Factory.Create<string>(this, value => { Model.NewNotes = value; }));
                        item.AddComponentParameter(53, "ValueExpression", (Expression<Func<string>>)(() => Model.NewNotes));
                        item.CloseComponent();

                        item.OpenComponent<FluentValidationMessage<string>>(54);
                        item.AddComponentParameter(55, "For", (Expression<Func<string>>)(() => Model.NewNotes));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    // Local network
                    grid.OpenComponent<FluentGridItem>(56);
                    grid.AddComponentParameter(57, "xs", (int?)12);
                    grid.AddAttribute(58, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<FluentCheckbox>(59);
                        item.AddComponentParameter(60, "Label", "Local Network");
                        item.AddComponentParameter(61, "Value", Model.NewLocalNet);
                        item.AddComponentParameter(62, "ValueChanged",
                            EventCallback.Factory.Create<bool>(this, value => { Model.NewLocalNet = value; }));
                        item.AddComponentParameter(63, "ValueExpression", (Expression<Func<bool>>)(() => Model.NewLocalNet));
                        item.CloseComponent();

                        item.OpenComponent<FluentIcon<Icons.Regular.Size16.Info>>(64);
                        // Must match the popover's AnchorId; renaming one without the other breaks
                        // the popover's anchor.
                        item.AddComponentParameter(65, "Id", "info");
                        item.AddComponentParameter(66, "Value", new Icons.Regular.Size16.Info());
                        item.AddComponentParameter(67, "OnClick",
                            EventCallback.Factory.Create<MouseEventArgs>(this, () => { _popVisible = !_popVisible; }));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    // Start IP
                    grid.OpenComponent<FluentGridItem>(68);
                    grid.AddComponentParameter(69, "xs", (int?)6);
                    grid.AddAttribute(70, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<FluentTextField>(71);
                        item.AddComponentParameter(72, "Style", "width: 100%;");
                        item.AddComponentParameter(73, "Label", "Start IP: ");
                        // Disabled only greys out the field; a value typed earlier stays in the
                        // model until SaveAsync blanks it.
                        item.AddComponentParameter(74, "Disabled", Model.NewLocalNet);
                        item.AddComponentParameter(75, "Value", Model.NewStart);
                        item.AddComponentParameter(76, "ValueChanged",
                            EventCallback.Factory.Create<string>(this, value => { Model.NewStart = value; }));
                        item.AddComponentParameter(77, "ValueExpression", (Expression<Func<string>>)(() => Model.NewStart));
                        item.CloseComponent();

                        item.OpenComponent<FluentValidationMessage<string>>(78);
                        item.AddComponentParameter(79, "For", (Expression<Func<string>>)(() => Model.NewStart));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    // End IP
                    grid.OpenComponent<FluentGridItem>(80);
                    grid.AddComponentParameter(81, "xs", (int?)6);
                    grid.AddAttribute(82, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<FluentTextField>(83);
                        item.AddComponentParameter(84, "Style", "width: 100%;");
                        item.AddComponentParameter(85, "Label", "End IP: ");
                        item.AddComponentParameter(86, "Disabled", Model.NewLocalNet);
                        item.AddComponentParameter(87, "Value", Model.NewEnd);
                        item.AddComponentParameter(88, "ValueChanged",
                            EventCallback.Factory.Create<string>(this, value => { Model.NewEnd = value; }));
                        item.AddComponentParameter(89, "ValueExpression", (Expression<Func<string>>)(() => Model.NewEnd));
                        item.CloseComponent();

                        item.OpenComponent<FluentValidationMessage<string>>(90);
                        item.AddComponentParameter(91, "For", (Expression<Func<string>>)(() => Model.NewEnd));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    // Ports
                    grid.OpenComponent<FluentGridItem>(92);
                    grid.AddComponentParameter(93, "xs", (int?)12);
                    grid.AddAttribute(94, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<FluentSwitch>(95);
                        item.AddComponentParameter(96, "Label", "Use Default Ports:");
                        item.AddComponentParameter(97, "Value", Model.NewAutoPorts);
                        item.AddComponentParameter(98, "ValueChanged",
                            EventCallback.Factory.Create<bool>(this, value => { Model.NewAutoPorts = value; }));
                        item.AddComponentParameter(99, "ValueExpression", (Expression<Func<bool>>)(() => Model.NewAutoPorts));
                        item.CloseComponent();

                        // No field message is rendered for the ports, so "Invalid port list" shows
                        // only in the ValidationSummary.
                        item.OpenComponent<FluentTextField>(100);
                        item.AddComponentParameter(101, "Label", "Ports (Manual):");
                        item.AddComponentParameter(102, "Style", "width: 100%;");
                        // While default ports are on, this text is kept but ignored by SaveAsync.
                        item.AddComponentParameter(103, "Disabled", Model.NewAutoPorts);
                        item.AddComponentParameter(104, "Value", Model.NewRange);
                        item.AddComponentParameter(105, "ValueChanged",
                            EventCallback.Factory.Create<string>(this, value => { Model.NewRange = value; }));
                        item.AddComponentParameter(106, "ValueExpression", (Expression<Func<string>>)(() => Model.NewRange));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();
                }));
                form.CloseComponent();
            }));
            body.CloseComponent();
        }));
        builder.CloseComponent();

        // Footer
        builder.OpenComponent<FluentDialogFooter>(107);
        builder.AddAttribute(108, "ChildContent", (RenderFragment)(footer =>
        {
            footer.OpenComponent<FluentButton>(109);
            footer.AddComponentParameter(110, "Appearance", (Appearance?)Appearance.Accent);
            // Create runs SaveAsync, which validates before it does anything else.
            footer.AddComponentParameter(111, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
            footer.AddAttribute(112, "ChildContent", (RenderFragment)(button => button.AddContent(113, "Create")));
            footer.CloseComponent();

            footer.OpenComponent<FluentButton>(114);
            footer.AddComponentParameter(115, "Appearance", (Appearance?)Appearance.Neutral);
            footer.AddComponentParameter(116, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelAsync));
            footer.AddAttribute(117, "ChildContent", (RenderFragment)(button => button.AddContent(118, "Cancel")));
            footer.CloseComponent();
        }));
        builder.CloseComponent();

        // Local network info popover
        builder.OpenComponent<FluentPopover>(119);
        builder.AddComponentParameter(120, "AnchorId", "info");
        builder.AddComponentParameter(121, "FixedPlacement", (bool?)true);
        builder.AddComponentParameter(122, "Open", _popVisible);
        // Keeps _popVisible in step when the popover closes itself, so the next icon click opens
        // it again instead of leaving it shut.
        builder.AddComponentParameter(123, "OpenChanged",
            EventCallback.Factory.Create<bool>(this, value => { _popVisible = value; }));
        builder.AddAttribute(124, "Header", (RenderFragment)(header => header.AddContent(125, "Local Network")));
        builder.AddAttribute(126, "Body", (RenderFragment)(body =>
            body.AddMarkupContent(127, "<p>\r\n            Uses the network interfaces on the ECM Computer to determin direct connected network ranges. Looks for Devices that are attached to the same subnet as the ECM computer.\r\n        </p>")));
        builder.CloseComponent();
    }
    #endregion
}
