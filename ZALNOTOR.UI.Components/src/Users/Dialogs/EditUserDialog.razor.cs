/*
 * Edits an identity user in a Fluent UI dialog. The dialog's Content is copied into an
 * IdentityUserMutable that the form binds to, and its roles are copied into a separate list that a
 * RoleCheckboxes child updates. Saving first validates through the EditContext. It then sends role
 * removals, role additions and finally the username, email and phone update to
 * IIdentityInformationService, and closes the dialog with the returned user. Exceptions from the
 * service are put into the form's validation message store so they show in its summary, and the
 * render tree is built by hand with builder calls in place of Razor markup.
 */
using ZenroRo.Elite.TotalClient.Abstractions.Identity;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using Icons = Microsoft.FluentUI.AspNetCore.Components.Icons;

namespace ZALNOTOR.UI.Components.Components.Users.Dialogs;

/// <summary>
/// Receives the user to edit as Content and reports the outcome through the cascaded FluentDialog,
/// handing a user to CloseAsync on save or CancelAsync on cancel.
/// </summary>
public class EditUserDialog : ComponentBase, IDisposable, IDialogContentComponent<IdentityUserDTO>
{
    /// <summary>
    /// Rebuilt on each parameter set; the form, the validator and the message store all attach to
    /// this one instance, so they must share it.
    /// </summary>
    private EditContext editContext = default!;
    /// <summary>
    /// Holds errors that don't come from data annotations, namely exception messages raised while
    /// saving.
    /// </summary>
    private ValidationMessageStore? messageStore;
    /// <summary>
    /// Working copy of the roles, compared against Content.Roles on save to work out which roles to
    /// remove and which to add.
    /// </summary>
    private List<string> selectedRoles = [];

    [Inject] private IIdentityInformationService IDService { get; set; } = default!;

    [Parameter] public IdentityUserDTO Content { get; set; } = default!;

    [CascadingParameter] public FluentDialog Dialog { get; set; } = default!;

    [SupplyParameterFromForm]
    public IdentityUserMutable Model { get; set; } = default!;

    /// <summary>
    /// Runs whenever parameters arrive, so a new Content resets the model, the edit context and the
    /// selected roles, dropping any unsaved edits.
    /// </summary>
    protected override void OnParametersSet()
    {
        Model = new IdentityUserMutable(Content);

        editContext = new EditContext(Model);
        // Each Validate call on this context raises the event, which clears earlier service errors
        // before the annotations are checked again.
        editContext.OnValidationRequested += HandleValidationRequested;

        messageStore = new ValidationMessageStore(editContext);


        // ToList makes a new list, so ticking boxes never alters Content.Roles, which the role
        // diff in SaveAsync relies on as the original state.
        selectedRoles = Content.Roles.ToList();

        base.OnParametersSet();
    }

    public void Dispose()
    {
    }

    /// <summary>
    /// Clears only this store's messages; data annotation messages live in the
    /// DataAnnotationsValidator's own store.
    /// </summary>
    private void HandleValidationRequested(object? sender, ValidationRequestedEventArgs e)
        => messageStore?.Clear();

    /// <summary>
    /// Does nothing when validation fails, leaving the field messages on screen. Role calls are
    /// awaited one at a time. For example, with Content.Roles of Admin and User and selected roles
    /// of User and Editor, Admin is removed, then Editor is added, and then the details are
    /// updated.
    /// </summary>
    private async Task SaveAsync()
    {
        if (editContext.Validate())
        {
            try
            {
                //first removing roles
                foreach (var r in Content.Roles.Where(r => !selectedRoles.Contains(r)))
                    await IDService.RemoveRoleAsync(Content.Id, r);

                //then adding roles
                foreach (var r in selectedRoles.Where(r => !Content.Roles.Contains(r)))
                    await IDService.AddRoleAsync(Content.Id, r);

                //Then saving any updated details.
                Content = await IDService.UpdateUserAsyncA(Content.Id, x =>
                {
                    x.Email = Model.Email;
                    x.PhoneNumber = Model.PhoneNumber;
                    x.UserName = Model.UserName;
                });
                // The dialog closes only when the service returns a user; a null result leaves it
                // open with no message.
                if (Content != null) await Dialog.CloseAsync(Content);
            }
            catch (Exception e)
            {
                // An empty field name makes this a model-level error, so it appears in
                // FluentValidationSummary rather than under any single field.
                messageStore?.Add(new FieldIdentifier(Model, string.Empty), e.Message);
                // Tells the form to refresh its validation display so the new message appears.
                editContext.NotifyValidationStateChanged();
            }
        }
    }

    private async Task CancelAsync()
    {
        // Passes Content to the dialog's caller as the cancel result.
        await Dialog.CancelAsync(Content);
    }

    /// <summary>
    /// Sequence numbers are fixed literals so Blazor's diffing can match frames between renders;
    /// reusing or reordering them changes how updates are applied.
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
                // The title comes from the parameters the dialog was opened with.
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
            body.OpenComponent<FluentEditForm>(16);
            // Passing the shared EditContext rather than a model means messages from both
            // messageStore and the validator show in this form.
            body.AddComponentParameter(17, "EditContext", editContext);
            body.AddAttribute(18, "ChildContent", (RenderFragment<EditContext>)(context => form =>
            {
                // Hooks data annotation checks, including the attributes on IdentityUserMutable,
                // into the edit context.
                form.OpenComponent<DataAnnotationsValidator>(19);
                form.CloseComponent();
                form.OpenComponent<FluentValidationSummary>(21);
                form.CloseComponent();
                form.OpenComponent<FluentGrid>(23);
                form.AddAttribute(24, "ChildContent", (RenderFragment)(grid =>
                {
                    grid.OpenComponent<FluentGridItem>(25);
                    // Full width on extra-small screens and half width from medium up, so the
                    // fields and the roles sit side by side on wider screens.
                    grid.AddComponentParameter(26, "xs", (int?)12);
                    grid.AddComponentParameter(27, "md", (int?)6);
                    grid.AddAttribute(28, "ChildContent", (RenderFragment)(fields =>
                    {
                        fields.OpenComponent<FluentTextField>(29);
                        fields.AddComponentParameter(30, "Style", "width: 80%;");
                        fields.AddComponentParameter(31, "Label", "UserName: ");
                        fields.AddComponentParameter(32, "Value", Model.UserName);
                        fields.AddComponentParameter(33, "ValueChanged",
                            EventCallback.Factory.Create<string>(this, (string value) => { Model.UserName = value; }));
                        // ValueExpression tells the field which model property it edits, so that
                        // property's validation messages and field state line up with it.
                        fields.AddComponentParameter(34, "ValueExpression", (Expression<Func<string>>)(() => Model.UserName));
                        fields.CloseComponent();
                        fields.OpenComponent<FluentValidationMessage<string>>(36);
                        fields.AddComponentParameter(37, "For", (Expression<Func<string>>)(() => Model.UserName));
                        fields.CloseComponent();

                        fields.OpenComponent<FluentTextField>(39);
                        fields.AddComponentParameter(40, "Style", "width: 80%;");
                        fields.AddComponentParameter(41, "Label", "Email: ");
                        fields.AddComponentParameter(42, "Value", Model.Email);
                        fields.AddComponentParameter(43, "ValueChanged",
                            EventCallback.Factory.Create<string>(this, (string value) => { Model.Email = value; }));
                        fields.AddComponentParameter(44, "ValueExpression", (Expression<Func<string>>)(() => Model.Email));
                        fields.CloseComponent();
                        fields.OpenComponent<FluentValidationMessage<string>>(46);
                        fields.AddComponentParameter(47, "For", (Expression<Func<string>>)(() => Model.Email));
                        fields.CloseComponent();

                        fields.OpenComponent<FluentTextField>(49);
                        fields.AddComponentParameter(50, "Style", "width: 80%;");
                        fields.AddComponentParameter(51, "Label", "Phone: ");
                        fields.AddComponentParameter(52, "Value", Model.PhoneNumber);
                        fields.AddComponentParameter(53, "ValueChanged",
                            EventCallback.Factory.Create<string>(this, (string value) => { Model.PhoneNumber = value; }));
                        fields.AddComponentParameter(54, "ValueExpression", (Expression<Func<string>>)(() => Model.PhoneNumber));
                        fields.CloseComponent();
                        fields.OpenComponent<FluentValidationMessage<string>>(56);
                        fields.AddComponentParameter(57, "For", (Expression<Func<string>>)(() => Model.PhoneNumber));
                        fields.CloseComponent();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<FluentGridItem>(59);
                    grid.AddComponentParameter(60, "xs", (int?)12);
                    grid.AddComponentParameter(61, "md", (int?)6);
                    grid.AddAttribute(62, "ChildContent", (RenderFragment)(roles =>
                    {
                        roles.OpenComponent<RoleCheckboxes>(63);
                        // Passes the list itself; SelectedRolesChanged replaces the field with
                        // whatever list the child sends back.
                        roles.AddComponentParameter(64, "SelectedRoles", selectedRoles);
                        roles.AddComponentParameter(65, "SelectedRolesChanged",
                            EventCallback.Factory.Create<List<string>>(this, (List<string> value) => { selectedRoles = value; }));
                        roles.CloseComponent();
                    }));
                    grid.CloseComponent();
                }));
                form.CloseComponent();
            }));
            body.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<FluentDialogFooter>(67);
        builder.AddAttribute(68, "ChildContent", (RenderFragment)(footer =>
        {
            footer.OpenComponent<FluentButton>(69);
            footer.AddComponentParameter(70, "Appearance", (Appearance?)Appearance.Accent);
            // The Save button runs SaveAsync, and the mouse event args are not used.
            footer.AddComponentParameter(71, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(SaveAsync)));
            footer.AddAttribute(72, "ChildContent", (RenderFragment)(text => text.AddContent(73, "Save")));
            footer.CloseComponent();
            footer.OpenComponent<FluentButton>(75);
            footer.AddComponentParameter(76, "Appearance", (Appearance?)Appearance.Neutral);
            footer.AddComponentParameter(77, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(CancelAsync)));
            footer.AddAttribute(78, "ChildContent", (RenderFragment)(text => text.AddContent(79, "Cancel")));
            footer.CloseComponent();
        }));
        builder.CloseComponent();
    }
}

/// <summary>
/// Form model holding editable copies of the user's fields, so typing never changes the DTO
/// directly; UserID carries the Id, and no field in the dialog edits it.
/// </summary>
public class IdentityUserMutable
{
    public IdentityUserMutable(IdentityUserDTO identityUser)
    {
        UserName = identityUser.UserName;
        Email = identityUser.Email;
        PhoneNumber = identityUser.PhoneNumber;
        UserID = identityUser.Id;
    }


    [AlphanumericAttribute]
    [Required]
    [Display(Name = "Username")]
    public string UserName { get; set; }

    [Required]
    [EmailAddress]
    [Display(Name = "Email")]
    public string Email { get; set; }

    /// <summary>
    /// The constructor leaves both password fields null; with no Required attribute, and Compare
    /// finding two nulls equal, they pass validation as long as nothing sets them.
    /// </summary>
    [DataType(DataType.Password)]
    [Display(Name = "Password")]
    public string Password { get; set; }

    [DataType(DataType.Password)]
    [Display(Name = "Confirm password")]
    [Compare("Password", ErrorMessage = "The password and confirmation password do not match.")]
    public string ConfirmPassword { get; set; }

    /// <summary>
    /// Lets the phone number be left empty while still checking any value that is entered.
    /// </summary>
    [OptionalPhone]
    [Display(Name = "Phone number")]
    public string PhoneNumber { get; set; }

    public string UserID { get; set; }
}
