/*
 * Provides one dialog for both creating a device group and editing an existing one. The dialog
 * copies the incoming group record into a mutable form model and binds the form fields to it
 * through a hand-written render tree. It validates the model against its data annotations. On save
 * it copies the validated values out and passes them to the group service as a create or an
 * update, choosing by the dialog's primary action text, then closes the dialog. The validation
 * handler attached at initialization is removed again on disposal.
 */
using ZALNOTOR.UI.Components.Components.Common;
using ZALNOTOR.UI.Components.Components.Misc;
using ZenroRo.Elite.TotalClient.Abstractions.GroupsV2;
using ZenroRo.Elite.TotalClient.Abstractions.SubscriptionsV2;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using Icons = Microsoft.FluentUI.AspNetCore.Components.Icons;

namespace ZALNOTOR.UI.Components.Components.Devices.Dialogs;

/// <summary>
/// Form-bound copy of a group record. The form edits this object, and SaveAsync copies the values
/// out of it; the record passed in as dialog content is only read.
/// </summary>
public class DeviceGroupMutable
{
    /// <summary>
    /// Copies the six editable fields from the record, including the subscription identifier and
    /// source that the subscription selector uses. These assignments run after the property
    /// initializers below, so the record's notes and color replace the defaults whenever this
    /// constructor is used.
    /// </summary>
    public DeviceGroupMutable(DeviceGroupDTOV2 deviceGroup)
    {
        DeviceGroupName = deviceGroup.DeviceGroupName;
        DeviceGroupNotes = deviceGroup.DeviceGroupNotes;
        DeviceGroupCode = deviceGroup.DeviceGroupCode;
        DeviceGroupColor = deviceGroup.DeviceGroupColor;
        DeviceGroupSubscriptionUUID = deviceGroup.SubscriptionUUID;
        SubscriptionSource = deviceGroup.SubscriptionSource;
    }

    /// <summary>
    /// The Required attributes are what the form's DataAnnotationsValidator checks when SaveAsync
    /// calls Validate. An empty or whitespace-only name fails with this message.
    /// </summary>
    [Required(ErrorMessage = "Name is required")]
    public string DeviceGroupName { get; set; }
    public string DeviceGroupNotes { get; set; } = string.Empty;
    [Required(ErrorMessage = "Code is required")]
    public string DeviceGroupCode { get; set; }
    public string DeviceGroupColor { get; set; } = "#000000";
    public string DeviceGroupSubscriptionUUID { get; set; }
    public SubscriptionSourceObjectDTOV2 SubscriptionSource { get; set; }


}

/// <summary>
/// Dialog content component: the dialog service supplies the group record as Content. The title and
/// primary action text are read from the cascaded dialog's parameters.
/// </summary>
public class DeviceGroupDialog : ComponentBase, IDialogContentComponent<DeviceGroupDTOV2>, IDisposable
{
    [Parameter]
    public DeviceGroupDTOV2 Content { get; set; }
    [CascadingParameter]
    public FluentDialog Dialog { get; set; } = default!;
    [Inject]
    IDeviceGroupServiceV2 DeviceGroupService { get; set; }
    /// <summary>
    /// OnInitializedAsync assigns this from Content and builds the edit context over that same
    /// instance. The field bindings in BuildRenderTree read and write it.
    /// </summary>
    [SupplyParameterFromForm]
    DeviceGroupMutable Model { get; set; }
    private EditContext editContext = null!;
    /// <summary>
    /// Belongs to editContext. HandleValidationRequested empties it at the start of each validation
    /// pass.
    /// </summary>
    private ValidationMessageStore? messageStore;

    /// <summary>
    /// Order matters here. The model must exist before the edit context wraps it, and the handler
    /// and message store must be attached to that context before the first render hands it to the
    /// EditForm.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        Model = new DeviceGroupMutable(Content);
        editContext = new EditContext(Model);
        editContext.OnValidationRequested += HandleValidationRequested;
        messageStore = new ValidationMessageStore(editContext);
        await base.OnInitializedAsync();
    }


    /// <summary>
    /// Runs on each Validate call and empties only this component's store. Messages held in the
    /// annotation validator's own store are not affected.
    /// </summary>
    private void HandleValidationRequested(object? sender, ValidationRequestedEventArgs e) => messageStore?.Clear();

    /// <summary>
    /// Saves only when validation passes. Otherwise the dialog stays open and the ValidationSummary
    /// lists the messages, for example "Name is required" when the name field was cleared.
    /// </summary>
    async Task SaveAsync()
    {
        if (editContext.Validate())
        {
            // The with expression builds a new record from Content carrying the four edited text
            // fields and leaves Content unchanged. The subscription identifier is not part of this
            // copy, so the callbacks read it from Model directly.
            var temp = Content with { DeviceGroupName = Model.DeviceGroupName, DeviceGroupCode = Model.DeviceGroupCode, DeviceGroupNotes = Model.DeviceGroupNotes, DeviceGroupColor = Model.DeviceGroupColor };
            // The mode comes from the primary action text set by the caller. The factory's add
            // dialog passes "Add" and gets a create; its edit dialog passes "Ok" and falls to the
            // update branch, so changing either label string changes which service call is made.
            if (Dialog.Instance.Parameters.PrimaryAction == "Add")
            {
                // The callback assigns the same five values in both branches. The create call
                // carries no group identifier.
                await DeviceGroupService.CreateDeviceGroupAsync((x) =>
                {
                    x.DeviceGroupName = temp.DeviceGroupName;
                    x.DeviceGroupNotes = temp.DeviceGroupNotes;
                    x.DeviceGroupCode = temp.DeviceGroupCode;
                    x.DeviceGroupColor = temp.DeviceGroupColor;
                    x.SubscriptionUUID = Model.DeviceGroupSubscriptionUUID;

                }, CancellationToken.None);
            }
            else
            {
                // The update targets the identifier of the record the dialog was opened with,
                // which the form never edits.
                await DeviceGroupService.UpdateDeviceGroupAsync(Content.DeviceGroupUUID, (x) =>
                {
                    x.DeviceGroupName = temp.DeviceGroupName;
                    x.DeviceGroupNotes = temp.DeviceGroupNotes;
                    x.DeviceGroupCode = temp.DeviceGroupCode;
                    x.DeviceGroupColor = temp.DeviceGroupColor;
                    x.SubscriptionUUID = Model.DeviceGroupSubscriptionUUID;

                }, CancellationToken.None);
            }
            // Reached only after the service call completes. If that call throws, the dialog is
            // not closed.
            await Dialog.CloseAsync();
        }



    }

    /// <summary>
    /// Dismisses the dialog through its cancel path without any service call.
    /// </summary>
    async Task CancelAsync()
    {

        await Dialog.CancelAsync();
    }

    #region Layout
    /// <summary>
    /// Builds the markup by hand: a header with an icon and title, then an EditForm over
    /// editContext holding the validators and a responsive grid of fields, then a footer with the
    /// save and cancel buttons. The integer arguments are sequence numbers the renderer uses to
    /// match frames between renders, so each one must stay a fixed constant for its call site.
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
                // The title comes from the dialog parameters set by the factory, for example "Edit
                // Device Group".
                stack.AddAttribute(11, "ChildContent", (RenderFragment)(label => label.AddContent(12, Dialog.Instance.Parameters.Title)));
                stack.CloseComponent();
            }));
            header.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<FluentDialogBody>(14);
        builder.AddAttribute(15, "ChildContent", (RenderFragment)(body =>
        {
            body.OpenComponent<EditForm>(16);
            body.AddComponentParameter(17, "EditContext", editContext);
            // Passing EditContext instead of Model makes the form use the context created at
            // initialization. That is the context SaveAsync validates and the one carrying the
            // validation handler.
            body.AddAttribute(18, "ChildContent", (RenderFragment<EditContext>)(context => form =>
            {
                // Rendering the validator inside the form attaches data-annotation checks to the
                // cascaded context, which is what makes the Required attributes take effect.
                form.OpenComponent<DataAnnotationsValidator>(19);
                form.CloseComponent();
                form.OpenComponent<ValidationSummary>(21);
                form.CloseComponent();
                form.OpenComponent<FluentGrid>(23);
                form.AddAttribute(24, "ChildContent", (RenderFragment)(grid =>
                {
                    grid.OpenComponent<FluentGridItem>(25);
                    // An xs value of 12 gives each field a full row on small screens. At md the
                    // name takes 8 of 12 columns and the code takes the remaining 4, so the two
                    // share one row.
                    grid.AddComponentParameter(26, "xs", (int?)12);
                    grid.AddComponentParameter(27, "md", (int?)8);
                    grid.AddAttribute(28, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<FluentTextField>(29);
                        item.AddComponentParameter(30, "Label", "Group Name: ");
                        item.AddComponentParameter(31, "Style", "width: 100%;");
                        item.AddComponentParameter(32, "Value", Model.DeviceGroupName);
                        item.AddComponentParameter(33, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => Model.DeviceGroupName = value));
                        // Value, ValueChanged and ValueExpression together form a two-way binding.
                        // Typing writes back to Model, and the expression lets the field find the
                        // validation messages for DeviceGroupName.
                        item.AddComponentParameter(34, "ValueExpression", (Expression<Func<string>>)(() => Model.DeviceGroupName));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<FluentGridItem>(36);
                    grid.AddComponentParameter(37, "xs", (int?)12);
                    grid.AddComponentParameter(38, "md", (int?)4);
                    grid.AddAttribute(39, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<FluentTextField>(40);
                        item.AddComponentParameter(41, "Label", "Group Code: ");
                        item.AddComponentParameter(42, "Style", "width: 100%;");
                        item.AddComponentParameter(43, "Value", Model.DeviceGroupCode);
                        item.AddComponentParameter(44, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => Model.DeviceGroupCode = value));
                        item.AddComponentParameter(45, "ValueExpression", (Expression<Func<string>>)(() => Model.DeviceGroupCode));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<FluentGridItem>(47);
                    grid.AddComponentParameter(48, "xs", (int?)12);
                    grid.AddAttribute(49, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<FluentTextArea>(50);
                        item.AddComponentParameter(51, "Label", "Group Notes: ");
                        item.AddComponentParameter(52, "Style", "width: 100%;");
                        item.AddComponentParameter(53, "Value", Model.DeviceGroupNotes);
                        item.AddComponentParameter(54, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => Model.DeviceGroupNotes = value));
                        item.AddComponentParameter(55, "ValueExpression", (Expression<Func<string>>)(() => Model.DeviceGroupNotes));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<FluentGridItem>(57);
                    grid.AddComponentParameter(58, "xs", (int?)12);
                    grid.AddAttribute(59, "ChildContent", (RenderFragment)(item =>
                    {
                        // Unlike the text fields, the color picker gets a starting value and a
                        // change callback instead of a bound Value. Each pick writes the new color
                        // string into Model.
                        item.OpenComponent<ColorPicker>(60);
                        item.AddComponentParameter(61, "Label", "Group Color:");
                        item.AddComponentParameter(62, "ColorChanged", EventCallback.Factory.Create<string>(this, (string x) => Model.DeviceGroupColor = x));
                        item.AddComponentParameter(63, "InitialValue", Model.DeviceGroupColor);
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<FluentGridItem>(65);
                    grid.AddComponentParameter(66, "xs", (int?)12);
                    grid.AddAttribute(67, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<SubscriptionSelectorV2>(68);
                        item.AddComponentParameter(69, "SubscriptionSource", Model.SubscriptionSource);
                        // ValidationFor ties the selector to the subscription identifier's
                        // validation messages, alongside the usual two-way binding of that
                        // identifier.
                        item.AddComponentParameter(70, "ValidationFor", (Expression<Func<string>>)(() => Model.DeviceGroupSubscriptionUUID));
                        item.AddComponentParameter(71, "Value", Model.DeviceGroupSubscriptionUUID);
                        item.AddComponentParameter(72, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => Model.DeviceGroupSubscriptionUUID = value));
                        item.AddComponentParameter(73, "ValueExpression", (Expression<Func<string>>)(() => Model.DeviceGroupSubscriptionUUID));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();
                }));
                form.CloseComponent();
            }));
            body.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<FluentDialogFooter>(75);
        builder.AddAttribute(76, "ChildContent", (RenderFragment)(footer =>
        {
            footer.OpenComponent<FluentButton>(77);
            footer.AddComponentParameter(78, "Appearance", (Appearance?)Appearance.Accent);
            // Both buttons' callbacks are created with this component as receiver, so the dialog
            // re-renders after the save or cancel task completes.
            footer.AddComponentParameter(79, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
            // The button label is the primary action text, the same string SaveAsync compares with
            // "Add".
            footer.AddAttribute(80, "ChildContent", (RenderFragment)(button => button.AddContent(81, Dialog.Instance.Parameters.PrimaryAction)));
            footer.CloseComponent();

            footer.OpenComponent<FluentButton>(83);
            footer.AddComponentParameter(84, "Appearance", (Appearance?)Appearance.Neutral);
            footer.AddComponentParameter(85, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelAsync));
            footer.AddAttribute(86, "ChildContent", (RenderFragment)(button => button.AddContent(87, "Cancel")));
            footer.CloseComponent();
        }));
        builder.CloseComponent();
    }
    #endregion

    #region IDisposable
    /// <summary>
    /// Detaches the handler from the edit context created in OnInitializedAsync.
    /// </summary>
    public void Dispose()
    {
        editContext.OnValidationRequested -= HandleValidationRequested;
    }
    #endregion

}
