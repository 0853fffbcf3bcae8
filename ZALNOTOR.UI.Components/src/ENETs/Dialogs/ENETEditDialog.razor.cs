/*
 * Renders the body of a Fluent UI dialog that edits one ENET record's name, code, notes and color,
 * and saves the edits through the injected ENET service. On initialization it builds a mutable
 * Model from the incoming Content and an EditContext over that Model, and the form fields write
 * straight into the Model. Save validates the context, sends the four edited values to
 * UpdateENETAsync keyed by the record's ENETUUID, and closes the dialog with the returned record.
 * Cancel closes it without a result. The header title and button captions come from the hosting
 * dialog's parameters.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using ZALNOTOR.UI.Components.Components.Misc;
using ZenroRo.Elite.TotalClient.Abstractions.ENETv2;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;
using Icons = Microsoft.FluentUI.AspNetCore.Components.Icons;

namespace ZALNOTOR.UI.Components.Components.ENETs.Dialogs;

public class ENETEditDialog : ComponentBase, IDialogContentComponent<ENETDTOV2>, IAsyncDisposable
{
    /// <summary>
    /// Created once in OnInitializedAsync over Model. The form, its validators and SaveAsync all
    /// share this single instance.
    /// </summary>
    private EditContext editContext = default!;
    /// <summary>
    /// Tied to editContext and cleared at the start of every validation pass by
    /// HandleValidationRequested.
    /// </summary>
    private ValidationMessageStore messageStore = default!;

    [Inject] private IENETServiceV2 _eNETService { get; set; } = default!;

    /// <summary>
    /// Contents that will be passed to us by the Dialog manager
    /// </summary>
    [Parameter]
    public ENETDTOV2 Content { get; set; }

    /// <summary>
    /// The dialog hosting this content
    /// </summary>
    [CascadingParameter]
    public FluentDialog Dialog { get; set; }

    /// <summary>
    /// The editable code, name, color and notes
    /// </summary>
    [SupplyParameterFromForm] private ENETRangeMutable Model { get; set; }

    protected override async Task OnInitializedAsync()
    {
        // Model is built from Content only here. The fields write to Model, and Content is
        // replaced only in SaveAsync with the service's result.
        Model = new ENETRangeMutable(Content);
        editContext = new(Model);
        // Subscribed before the first render, so on each Validate call this clearing runs before
        // the DataAnnotationsValidator, rendered later, adds its messages.
        editContext.OnValidationRequested += HandleValidationRequested;
        messageStore = new(editContext);

        await base.OnInitializedAsync();
    }

    public ValueTask DisposeAsync()
    {
        return ValueTask.CompletedTask;
    }

    /// <summary>
    /// Removes only messages held in this component's own store, so they do not carry over from an
    /// earlier pass.
    /// </summary>
    private void HandleValidationRequested(object? sender, ValidationRequestedEventArgs e)
        => messageStore?.Clear();

    private async Task SaveAsync()
    {
        // The Save button sits in the footer, outside the EditForm, so it does not submit the form
        // and validation has to be run here. On failure the dialog stays open with the summary and
        // field messages showing.
        if (!editContext.Validate()) return;

        // The callback sets code, name, color and notes on the record with this ENETUUID, and the
        // returned record becomes the new Content. If the call throws, CloseAsync is never reached
        // and the dialog stays open. CancellationToken.None means nothing in this component can
        // cancel the call.
        Content = await _eNETService.UpdateENETAsync(Content.ENETUUID, x =>
                   {
                       x.ENETCode = Model.NewCode;
                       x.ENETName = Model.NewName;
                       x.ENETColor = Model.NewColor;
                       x.ENETNotes = Model.NewNotes;
                   }, CancellationToken.None);

        //You must do this in order for the control that invoked the dialog to have results
        await Dialog.CloseAsync(Content);
    }

    /// <summary>
    /// Closes the dialog as cancelled with no result, without any call to the service.
    /// </summary>
    private async Task CancelAsync()
    {
        await Dialog.CancelAsync();
    }

    /// <summary>
    /// This hand-written tree stands in for Razor markup. Each integer is a sequence number the
    /// renderer uses to diff renders, so each call site must keep its own constant number when code
    /// is moved or added.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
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

                stack.OpenComponent<FluentLabel>(9);
                stack.AddComponentParameter(10, "Typo", Typography.PaneHeader);
                stack.AddAttribute(11, "ChildContent", (RenderFragment)(label =>
                    label.AddContent(12, Dialog.Instance.Parameters.Title)));
                stack.CloseComponent();
            }));
            header.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<FluentDialogBody>(14);
        builder.AddAttribute(15, "ChildContent", (RenderFragment)(body =>
        {
            body.OpenComponent<EditForm>(16);
            // Passing the shared EditContext instead of a model means the form and SaveAsync
            // validate the same state.
            body.AddComponentParameter(17, "EditContext", editContext);
            body.AddAttribute(18, "ChildContent", (RenderFragment<EditContext>)(context => form =>
            {
                form.OpenComponent<DataAnnotationsValidator>(19);
                form.CloseComponent();

                form.OpenComponent<ValidationSummary>(21);
                form.CloseComponent();

                form.OpenComponent<FluentGrid>(23);
                form.AddAttribute(24, "ChildContent", (RenderFragment)(grid =>
                {
                    grid.OpenComponent<FluentGridItem>(25);
                    grid.AddComponentParameter(26, "xs", (int?)8);
                    grid.AddAttribute(27, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<FluentTextField>(28);
                        item.AddComponentParameter(29, "Style", "width: 100%;");
                        item.AddComponentParameter(30, "Label", "Name: ");
                        // Value, ValueChanged and ValueExpression together form a two-way binding.
                        // Typing writes into Model.NewName, and the expression tells the field
                        // which Model property its validation state belongs to.
                        item.AddComponentParameter(31, "Value", Model.NewName);
                        item.AddComponentParameter(32, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => Model.NewName = value));
                        item.AddComponentParameter(33, "ValueExpression", (Expression<Func<string>>)(() => Model.NewName));
                        item.CloseComponent();

                        item.OpenComponent<ValidationMessage<string>>(35);
                        item.AddComponentParameter(36, "For", (Expression<Func<string>>)(() => Model.NewName));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<FluentGridItem>(38);
                    grid.AddComponentParameter(39, "xs", (int?)4);
                    grid.AddAttribute(40, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<FluentTextField>(41);
                        item.AddComponentParameter(42, "Style", "width: 100%;");
                        item.AddComponentParameter(43, "Label", "Code: ");
                        item.AddComponentParameter(44, "Value", Model.NewCode);
                        item.AddComponentParameter(45, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => Model.NewCode = value));
                        item.AddComponentParameter(46, "ValueExpression", (Expression<Func<string>>)(() => Model.NewCode));
                        item.CloseComponent();

                        item.OpenComponent<ValidationMessage<string>>(48);
                        item.AddComponentParameter(49, "For", (Expression<Func<string>>)(() => Model.NewCode));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<FluentGridItem>(51);
                    grid.AddComponentParameter(52, "xs", (int?)12);
                    grid.AddAttribute(53, "ChildContent", (RenderFragment)(item =>
                    {
                        // Notes has no ValidationMessage, so any NewNotes error would appear only
                        // in the ValidationSummary.
                        item.OpenComponent<FluentTextArea>(54);
                        item.AddComponentParameter(55, "Style", "width: 100%;");
                        item.AddComponentParameter(56, "Label", "Notes");
                        item.AddComponentParameter(57, "Value", Model.NewNotes);
                        item.AddComponentParameter(58, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => Model.NewNotes = value));
                        item.AddComponentParameter(59, "ValueExpression", (Expression<Func<string>>)(() => Model.NewNotes));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<FluentGridItem>(61);
                    grid.AddComponentParameter(62, "xs", (int?)12);
                    grid.AddAttribute(63, "ChildContent", (RenderFragment)(item =>
                    {
                        // ColorPicker gets a starting value and a change callback but no bound
                        // expression. It writes changes into Model.NewColor but shows no field
                        // validation state.
                        item.OpenComponent<ColorPicker>(64);
                        item.AddComponentParameter(65, "Label", "ENET Color:");
                        item.AddComponentParameter(66, "ColorChanged", EventCallback.Factory.Create<string>(this, (string x) => Model.NewColor = x));
                        item.AddComponentParameter(67, "InitialValue", Model.NewColor);
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();
                }));
                form.CloseComponent();
            }));
            body.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<FluentDialogFooter>(69);
        builder.AddAttribute(70, "ChildContent", (RenderFragment)(footer =>
        {
            footer.OpenComponent<FluentButton>(71);
            footer.AddComponentParameter(72, "Appearance", (Appearance?)Appearance.Accent);
            // Captions for both buttons come from the dialog's PrimaryAction and SecondaryAction
            // parameters.
            footer.AddComponentParameter(73, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
            footer.AddAttribute(74, "ChildContent", (RenderFragment)(button =>
                button.AddContent(75, Dialog.Instance.Parameters.PrimaryAction)));
            footer.CloseComponent();

            footer.OpenComponent<FluentButton>(77);
            footer.AddComponentParameter(78, "Appearance", (Appearance?)Appearance.Neutral);
            footer.AddComponentParameter(79, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelAsync));
            footer.AddAttribute(80, "ChildContent", (RenderFragment)(button =>
                button.AddContent(81, Dialog.Instance.Parameters.SecondaryAction)));
            footer.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
