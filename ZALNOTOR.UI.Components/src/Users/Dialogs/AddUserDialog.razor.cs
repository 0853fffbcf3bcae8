/*
 * Collects a new user's name, phone, e-mail, password and roles in a dialog and creates that user
 * through the identity service. OnInitialized copies Content into a mutable model and builds an
 * EditContext whose validation-request and field-change events both rerun the password check into
 * a ValidationMessageStore; Dispose unhooks those handlers. The render tree is built by hand: a
 * header showing the dialog title, a body with an error label and the form, and a footer with
 * Create and Cancel buttons. SaveAsync validates, creates the user, adds each selected role, sets
 * the phone number and closes the dialog with the updated user.
 */
using ZenroRo.Elite.TotalClient.Abstractions.Identity;
using ZenroRo.FluentUI.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.FluentUI.AspNetCore.Components;
using System.Collections.Generic;
using System.Linq.Expressions;
using Icons = Microsoft.FluentUI.AspNetCore.Components.Icons;

namespace ZALNOTOR.UI.Components.Components.Users.Dialogs;

public class AddUserDialog : ComponentBase, IDialogContentComponent<IdentityUserDTO>, IDisposable
{
    /// <summary>
    /// Replaced as a whole by the RoleCheckboxes callback, and read by SaveAsync only after the
    /// user exists.
    /// </summary>
    private List<string> selectedRoles = new List<string>();

    private EditContext? editContext;

    private ValidationMessageStore? messageStore;

    [Inject] private IIdentityInformationService IDService { get; set; }

    [Parameter] public IdentityUserDTO Content { get; set; } = default!;

    [CascadingParameter] public FluentDialog Dialog { get; set; } = default!;

    private string? errorMessage = null;

    [SupplyParameterFromForm] private IdentityUserMutable Model { get; set; } = default!;

    [Inject] private ILogger<AddUserDialog> logger { get; set; }

    protected override void OnInitialized()
    {
        // The form edits this copy, so Content stays as passed in until SaveAsync replaces it.
        Model = new IdentityUserMutable(Content);
        editContext = new EditContext(Model);
        // Both events run the same check, so password messages refresh on every field edit as well
        // as on submit.
        editContext.OnValidationRequested += EditContext_OnValidationRequested;
        editContext.OnFieldChanged += EditContext_OnFieldChanged;
        // The store belongs to this EditContext, so its messages show wherever a validation
        // message targets Model.Password.
        messageStore = new ValidationMessageStore(editContext);
        // The password rules come from the configured IdentityOptions, so the dialog checks the
        // same settings that Identity uses.
        passwordValidation = new PasswordValidation(identityOptions.Value.Password);
    }

    [Inject] private IOptions<IdentityOptions> identityOptions { get; set; } = default!;
    PasswordValidation passwordValidation = default!;

    void EditContext_OnValidationRequested(object? sender, ValidationRequestedEventArgs e)
        => ValidationRequested();
    void EditContext_OnFieldChanged(object? sender, FieldChangedEventArgs e)
        => ValidationRequested();

    /// <summary>
    /// Relies on OnInitialized having set editContext, which happens before the component can be
    /// disposed.
    /// </summary>
    public void Dispose()
    {
        editContext.OnValidationRequested -= EditContext_OnValidationRequested;
        editContext.OnFieldChanged -= EditContext_OnFieldChanged;
    }

    /// <summary>
    /// The store holds only password errors, so clearing all of it leaves the
    /// DataAnnotationsValidator's own messages in place. Each error string returned for the
    /// password becomes one message on that field.
    /// </summary>
    private void ValidationRequested()
    {
        messageStore!.Clear();
        foreach (var err in passwordValidation.IsValid(Model.Password!))
        {
            messageStore.Add(() => Model.Password, err);
        }
    }

    async Task SaveAsync()
    {       
        // Validate raises OnValidationRequested, so the password errors are refreshed and counted
        // here together with the attribute errors. Any message stops the save.
        if (editContext!.Validate() == false)
        {
            return;
        }

        try
        {
            // If the user name or the e-mail is null, nothing is created, no message is set and
            // the dialog stays open.
            if (Model.Email != null && Model.UserName != null)
            {
                var newUser = await IDService.CreateUserAsync(Model.UserName!, Model.Email!, CancellationToken.None, password: Model.Password);
                if (newUser != null)
                {
                    // Roles are added one by one after creation, because each call needs the new
                    // user's Id.
                    foreach (var item in selectedRoles)
                    {
                        await IDService.AddRoleAsync(newUser.Id, item, CancellationToken.None);
                    }
                    // The phone number is set in a separate update, and the DTO returned by that
                    // update becomes the dialog result.
                    Content = await IDService.UpdateUserAsyncA(newUser.Id, x => x.PhoneNumber = Model.PhoneNumber, CancellationToken.None);
                }
                else
                {
                    // The dialog still closes below, returning the Content it was opened with.
                    logger.LogWarning("Failed to create user");
                }
                await Dialog.CloseAsync(Content);
            }
        }
        catch (Exception ex) when (ex is UserUpdateFailedException or ArgumentException)
        {
            // A refused user (a taken user name, or an e-mail that another user has) is shown in
            // the header label. The dialog stays open, so the user can correct the input and retry.
            errorMessage = ex.Message;
        }
    }

    async Task CancelAsync()
    {
        await Dialog.CancelAsync();
    }

    /// <summary>
    /// Sequence numbers are fixed literals so that Blazor's diff matches frames across renders;
    /// gaps leave room for the numbers used in the child fragments.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FluentDialogHeader>(0);
        builder.AddComponentParameter(1, "ShowDismiss", (bool?)true);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)BuildHeader);
        builder.CloseComponent();

        builder.OpenComponent<FluentDialogBody>(14);
        builder.AddAttribute(15, "ChildContent", (RenderFragment)BuildBody);
        builder.CloseComponent();

        builder.OpenComponent<FluentDialogFooter>(90);
        builder.AddAttribute(91, "ChildContent", (RenderFragment)BuildFooter);
        builder.CloseComponent();
    }

    private void BuildHeader(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FluentStack>(3);
        builder.AddComponentParameter(4, "Orientation", Orientation.Horizontal);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(stack =>
        {
            stack.OpenComponent<FluentIcon<Icons.Regular.Size24.Settings>>(6);
            stack.AddComponentParameter(7, "Value", new Icons.Regular.Size24.Settings());
            stack.CloseComponent();

            stack.OpenComponent<FluentLabel>(9);
            stack.AddComponentParameter(10, "Typo", Typography.PaneHeader);
            // The header text is the Title from the dialog's parameters, not a field of this
            // component.
            stack.AddAttribute(11, "ChildContent", (RenderFragment)(label => label.AddContent(12, Dialog.Instance.Parameters.Title)));
            stack.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildBody(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FluentLabel>(16);
        builder.AddComponentParameter(17, "Color", (Color?)Color.Error);
        // errorMessage is null until SaveAsync catches a refused user, so the label starts empty.
        builder.AddAttribute(18, "ChildContent", (RenderFragment)(label => label.AddContent(19, errorMessage)));
        builder.CloseComponent();

        builder.OpenComponent<FluentEditForm>(21);
        // Passing the EditContext rather than the model makes the form use the instance that
        // carries the handlers and the message store.
        builder.AddComponentParameter(22, "EditContext", editContext);
        // The form's context argument is ignored; BuildForm reads the field editContext, which is
        // the same instance.
        builder.AddAttribute(23, "ChildContent", (RenderFragment<EditContext>)(context => BuildForm));
        builder.CloseComponent();
    }

    private void BuildForm(RenderTreeBuilder builder)
    {
        // Adds validation from data annotations alongside the password messages added by code.
        builder.OpenComponent<DataAnnotationsValidator>(24);
        builder.CloseComponent();

        builder.OpenComponent<FluentGrid>(26);
        builder.AddAttribute(27, "ChildContent", (RenderFragment)(grid =>
        {
            grid.OpenComponent<FluentGridItem>(28);
            // Each item takes the full width on extra-small screens and half the width from medium
            // screens up.
            grid.AddComponentParameter(29, "xs", (int?)12);
            grid.AddComponentParameter(30, "md", (int?)6);
            grid.AddAttribute(31, "ChildContent", (RenderFragment)BuildUserFields);
            grid.CloseComponent();

            grid.OpenComponent<FluentGridItem>(82);
            grid.AddComponentParameter(83, "xs", (int?)12);
            grid.AddComponentParameter(84, "md", (int?)6);
            grid.AddAttribute(85, "ChildContent", (RenderFragment)BuildRoleSelection);
            grid.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildUserFields(RenderTreeBuilder builder)
    {
        // The starting sequences 32, 42, 52, 62 and 72 are each passed to AddInputField, which
        // opens a region at that number.
        AddInputField<FluentTextField>(builder, 32, "width: 80%; min-width:150px;", "UserName: ",
            Model.UserName, value => Model.UserName = value, () => Model.UserName);
        AddInputField<FluentTextField>(builder, 42, "width: 80%;  min-width:150px;", "Phone: ",
            Model.PhoneNumber, value => Model.PhoneNumber = value, () => Model.PhoneNumber);
        AddInputField<FluentTextField>(builder, 52, "width: 80%;  min-width:150px;", "Email: ",
            Model.Email, value => Model.Email = value, () => Model.Email);
        AddInputField<FluentTextFieldPassword>(builder, 62, "width: 80%;  min-width:150px;", "Password: ",
            Model.Password, value => Model.Password = value, () => Model.Password);
        AddInputField<FluentTextFieldPassword>(builder, 72, "width: 80%;  min-width:150px;", "Confirm Password: ",
            Model.ConfirmPassword, value => Model.ConfirmPassword = value, () => Model.ConfirmPassword);
    }

    private void AddInputField<TField>(RenderTreeBuilder builder, int sequence, string style, string label,
        string? value, Action<string?> setValue, Expression<Func<string?>> valueExpression) where TField : IComponent
    {
        // Inside a region, sequence numbers restart at zero, so the five calls to this helper can
        // reuse 0 to 7 without colliding.
        builder.OpenRegion(sequence);
        builder.OpenComponent<TField>(0);
        builder.AddComponentParameter(1, "Style", style);
        builder.AddComponentParameter(2, "Label", label);
        builder.AddComponentParameter(3, "Value", value);
        // Creating the callback with this as the receiver makes the dialog rerender after the
        // setter runs.
        builder.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<string?>(this, setValue));
        // The expression names the bound field, so edits raise OnFieldChanged for that field and
        // validation can attach messages to it.
        builder.AddComponentParameter(5, "ValueExpression", valueExpression);
        builder.CloseComponent();

        builder.OpenComponent<FluentValidationMessage<string?>>(6);
        // The same expression selects this field's messages; for the password field that includes
        // errors added by ValidationRequested.
        builder.AddComponentParameter(7, "For", valueExpression);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private void BuildRoleSelection(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RoleCheckboxes>(86);
        builder.AddComponentParameter(87, "SelectedRoles", selectedRoles);
        // The callback stores the list that RoleCheckboxes reports, and SaveAsync then adds those
        // roles.
        builder.AddComponentParameter(88, "SelectedRolesChanged", EventCallback.Factory.Create<List<string>>(this, roles => selectedRoles = roles));
        builder.CloseComponent();
    }

    private void BuildFooter(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FluentButton>(92);
        builder.AddComponentParameter(93, "Appearance", (Appearance?)Appearance.Accent);
        // Create runs SaveAsync and Cancel runs CancelAsync, which closes the dialog without a
        // result.
        builder.AddComponentParameter(94, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
        builder.AddAttribute(95, "ChildContent", (RenderFragment)(button => button.AddContent(96, "Create")));
        builder.CloseComponent();

        builder.OpenComponent<FluentButton>(98);
        builder.AddComponentParameter(99, "Appearance", (Appearance?)Appearance.Neutral);
        builder.AddComponentParameter(100, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelAsync));
        builder.AddAttribute(101, "ChildContent", (RenderFragment)(button => button.AddContent(102, "Cancel")));
        builder.CloseComponent();
    }
}
