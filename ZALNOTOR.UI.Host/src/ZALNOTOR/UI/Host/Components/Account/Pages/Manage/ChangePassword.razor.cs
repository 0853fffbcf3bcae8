/*
 * Lets a signed-in user change their password through a posted form that checks the new password
 * against the configured Identity password rules before asking UserManager to change it.
 * OnInitializedAsync loads the current user and sends accounts without a password to the
 * set-password page. It also builds the EditContext, message store and password checker that the
 * form and the change handlers share. Every field change or validation request clears the message
 * store and refills it with the checker's errors for the new password, alongside the
 * data-annotation checks. On success the sign-in is refreshed and the user is redirected to
 * ReturnUrl or back here with a status message; on failure the Identity error descriptions are
 * shown instead.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using ZALNOTOR.UI.Components.Components.Users.Dialogs;
using ZALNOTOR.UI.Host.Components.Account.Shared;
using ZenroRo.FluentUI.Common;
using ZenroRo.Identity.Concrete.Data;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.FluentUI.AspNetCore.Components;

namespace ZALNOTOR.UI.Host.Components.Account.Pages.Manage;

/// <summary>
///     Manage / Change password
/// </summary>
[Authorize]
[Layout(typeof(ManageLayout))]
[Route("/Account/Manage/ChangePassword")]
public class ChangePassword : ComponentBase
{
    /// <summary>
    /// Built once over Input and handed to the form, so the password-rule errors added through
    /// messageStore and the data-annotation errors live in the same context and show in the same
    /// summary and field messages.
    /// </summary>
    private EditContext? _editContext;
    /// <summary>
    /// Error text shown by StatusMessage; it is set only when ChangePasswordAsync fails and stays
    /// null otherwise.
    /// </summary>
    private string? _message;
    /// <summary>
    /// Checker built from the configured IdentityOptions password rules; its IsValid returns an
    /// array of error messages for a given password.
    /// </summary>
    private PasswordValidation? _passwordValidation;
    /// <summary>
    /// Loaded once in OnInitializedAsync and reused by the change call and the sign-in refresh.
    /// </summary>
    private ApplicationUser? _user;
    private bool hasPassword;
    /// <summary>
    /// Holds only the password-rule errors; it is cleared before each check so messages from an
    /// earlier value do not linger.
    /// </summary>
    private ValidationMessageStore? messageStore;

    /// <summary>
    /// Gets or sets the identity options.
    /// </summary>
    [Inject]
    private IOptions<IdentityOptions> identityOptions { get; set; }

    [Inject]
    private ILogger<ChangePassword> Logger { get; set; } = default!;

    [Inject]
    private IdentityRedirectManager RedirectManager { get; set; } = default!;

    [Inject]
    private IdentityUserAccessor UserAccessor { get; set; } = default!;

    [Inject]
    private SignInManager<ApplicationUser> SignInManager { get; set; } = default!;

    [Inject]
    private UserManager<ApplicationUser> UserManager { get; set; } = default!;

    /// <summary>
    /// Cascaded request context; both the user accessor and the redirect status call need it, so
    /// this page relies on running within an HTTP request.
    /// </summary>
    [CascadingParameter]
    private HttpContext HttpContext { get; set; } = default!;

    /// <summary>
    /// Filled from posted fields named Input.*; the new() default gives an empty model when nothing
    /// was posted.
    /// </summary>
    [SupplyParameterFromForm]
    private InputModel Input { get; set; } = new();

    /// <summary>
    /// Read from the query string; when present, a successful change redirects there instead of
    /// showing the status message.
    /// </summary>
    [SupplyParameterFromQuery]
    private string? ReturnUrl { get; set; }

    /// <inheritdoc />
    protected override async Task OnInitializedAsync()
    {
        // The user is loaded first because the password check, the change call and the refresh all
        // use it.
        _user = await UserAccessor.GetRequiredUserAsync(HttpContext);
        hasPassword = await UserManager.HasPasswordAsync(_user);

        // An account with no password has no old password to confirm, so it is sent to the
        // set-password page.
        if (!hasPassword) RedirectManager.RedirectTo("Account/Manage/SetPassword");

        // The context wraps the same Input instance the form binds into, so the handlers and the
        // submit read the posted values.
        _editContext = new EditContext(Input);
        // Both events run the same check: OnValidationRequested fires when Validate is called,
        // OnFieldChanged whenever a bound field changes, including the old and confirm fields.
        _editContext.OnValidationRequested += EditContext_OnValidationRequested;
        _editContext.OnFieldChanged += EditContext_OnFieldChanged;
        messageStore = new ValidationMessageStore(_editContext);

        // The password rules are read once per page instance from the options snapshot.
        _passwordValidation = new PasswordValidation(identityOptions.Value.Password);

        base.OnInitialized();
    }

    private void EditContext_OnValidationRequested(object? sender, ValidationRequestedEventArgs e)
    {
        ValidationRequested();
    }

    private void EditContext_OnFieldChanged(object? sender, FieldChangedEventArgs e)
    {
        ValidationRequested();
    }

    public void Dispose()
    {
        _editContext.OnValidationRequested -= EditContext_OnValidationRequested;
        _editContext.OnFieldChanged -= EditContext_OnFieldChanged;
    }

    /// <summary>
    /// Re-runs the password rules on the current NewPassword. Example: if IsValid returns two
    /// messages for "abc", both are attached to the NewPassword field. A later value with no errors
    /// leaves the field clear, because the store is emptied first.
    /// </summary>
    private void ValidationRequested()
    {
        messageStore!.Clear();
        string[] results = _passwordValidation!.IsValid(Input.NewPassword);

        // Each message is keyed to the NewPassword field, so the FluentValidationMessage for that
        // field and the summary both show it.
        foreach (string error in results)
            messageStore.Add(() => Input.NewPassword, error);
    }

    private async Task OnValidSubmitAsync()
    {
        // Validate raises OnValidationRequested, so the password rules run once more on the final
        // posted value; any rule or annotation error returns here and leaves the messages on the
        // form.
        if (!_editContext.Validate()) return;

        // Identity verifies the old password and applies the new one in one call; a wrong old
        // password comes back as a failed result, not an exception.
        IdentityResult changePasswordResult =
            await UserManager.ChangePasswordAsync(_user, Input.OldPassword, Input.NewPassword);

        if (!changePasswordResult.Succeeded)
        {
            // Example: two failures described as "A" and "B" give "Error: A,B", shown by
            // StatusMessage on the next render.
            _message = $"Error: {string.Join(",", changePasswordResult.Errors.Select(error => error.Description))}";
            return;
        }

        // Changing the password changes the user's security data, so the sign-in cookie is
        // reissued to keep the current session valid.
        await SignInManager.RefreshSignInAsync(_user);
        Logger.LogInformation("User changed their password successfully.");

        string? statusMessage = "Your password has been changed";

        // ReturnUrl takes precedence; the status message is only passed in the else branch.
        if (ReturnUrl is not null)
            RedirectManager.RedirectTo(ReturnUrl);
        else
            RedirectManager.RedirectToCurrentPageWithStatus(statusMessage, HttpContext);
    }

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed per call site so the renderer can diff trees between renders;
        // keep them unique and unchanged when editing.
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder => titleBuilder.AddContent(2, "Change password")));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\r\n\r\n");
        builder.AddMarkupContent(4, "<h3>Change password</h3>\r\n");
        builder.OpenComponent<StatusMessage>(5);
        builder.AddComponentParameter(6, "Message", _message);
        builder.CloseComponent();
        builder.AddMarkupContent(7, "\r\n");
        builder.OpenComponent<FluentGrid>(8);
        builder.AddAttribute(9, "ChildContent", (RenderFragment)(gridBuilder =>
        {
            gridBuilder.OpenComponent<FluentGridItem>(10);
            gridBuilder.AddComponentParameter(11, "xs", 12);
            gridBuilder.AddComponentParameter(12, "sm", 6);
            gridBuilder.AddAttribute(13, "ChildContent", (RenderFragment)(itemBuilder =>
            {
                itemBuilder.OpenComponent<FluentEditForm>(14);
                // Passing the prepared EditContext rather than a Model lets the custom
                // messageStore errors feed the same validation components.
                itemBuilder.AddComponentParameter(15, "EditContext", _editContext);
                // FormName identifies this form when posted, so the posted values are bound back
                // into Input and the submit handler is run.
                itemBuilder.AddComponentParameter(16, "FormName", "change-password");
                itemBuilder.AddComponentParameter(17, "OnValidSubmit",
                    EventCallback.Factory.Create<EditContext>(this, OnValidSubmitAsync));
                itemBuilder.AddComponentParameter(18, "method", "post");
                itemBuilder.AddAttribute(19, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder =>
                {
                    formBuilder.OpenComponent<DataAnnotationsValidator>(20);
                    formBuilder.CloseComponent();
                    formBuilder.AddMarkupContent(21, "\r\n            ");
                    formBuilder.OpenComponent<FluentValidationSummary>(22);
                    formBuilder.AddComponentParameter(23, "class", "text-danger");
                    formBuilder.AddComponentParameter(24, "role", "alert");
                    formBuilder.CloseComponent();
                    formBuilder.AddMarkupContent(25, "\r\n            ");

                    formBuilder.OpenComponent<FluentTextFieldPassword>(26);
                    // The Name must match the property path so the posted value binds into
                    // Input.OldPassword.
                    formBuilder.AddComponentParameter(27, "Name", "Input.OldPassword");
                    formBuilder.AddComponentParameter(28, "Class", "form-control");
                    formBuilder.AddComponentParameter(29, "AutoComplete", "current-password");
                    formBuilder.AddComponentParameter(30, "Required", true);
                    formBuilder.AddComponentParameter(31, "Placeholder", "Please enter your old password.");
                    formBuilder.AddComponentParameter(32, "Label", "Old password");
                    formBuilder.AddComponentParameter(33, "Style", "width: 100%");
                    formBuilder.AddComponentParameter(34, "Value", Input.OldPassword);
                    formBuilder.AddComponentParameter(35, "ValueChanged",
                        EventCallback.Factory.Create<string>(this, (string value) => { Input.OldPassword = value; }));
                    // ValueExpression names the field for the EditContext, so OnFieldChanged and
                    // the matching FluentValidationMessage key on Input.OldPassword.
                    formBuilder.AddComponentParameter(36, "ValueExpression", (Expression<Func<string>>)(() => Input.OldPassword));
                    formBuilder.CloseComponent();
                    formBuilder.AddMarkupContent(37, "\r\n            ");
                    formBuilder.OpenComponent<FluentValidationMessage<string>>(38);
                    formBuilder.AddComponentParameter(39, "For", (Expression<Func<string>>)(() => Input.OldPassword));
                    formBuilder.AddComponentParameter(40, "class", "text-danger");
                    formBuilder.CloseComponent();
                    formBuilder.AddMarkupContent(41, "\r\n            ");

                    formBuilder.OpenComponent<FluentTextFieldPassword>(42);
                    formBuilder.AddComponentParameter(43, "Name", "Input.NewPassword");
                    formBuilder.AddComponentParameter(44, "Class", "form-control");
                    formBuilder.AddComponentParameter(45, "AutoComplete", "new-password");
                    formBuilder.AddComponentParameter(46, "Required", true);
                    formBuilder.AddComponentParameter(47, "Placeholder", "Please enter your new password.");
                    formBuilder.AddComponentParameter(48, "Label", "New password");
                    formBuilder.AddComponentParameter(49, "Style", "width: 100%");
                    formBuilder.AddComponentParameter(50, "Value", Input.NewPassword);
                    formBuilder.AddComponentParameter(51, "ValueChanged",
                        EventCallback.Factory.Create<string>(this, (string value) => { Input.NewPassword = value; }));
                    formBuilder.AddComponentParameter(52, "ValueExpression", (Expression<Func<string>>)(() => Input.NewPassword));
                    formBuilder.CloseComponent();
                    formBuilder.AddMarkupContent(53, "\r\n            ");
                    // Shows both the Required error and every password-rule message stored for
                    // NewPassword.
                    formBuilder.OpenComponent<FluentValidationMessage<string>>(54);
                    formBuilder.AddComponentParameter(55, "For", (Expression<Func<string>>)(() => Input.NewPassword));
                    formBuilder.AddComponentParameter(56, "class", "text-danger");
                    formBuilder.CloseComponent();
                    formBuilder.AddMarkupContent(57, "\r\n            ");

                    formBuilder.OpenComponent<FluentTextFieldPassword>(58);
                    formBuilder.AddComponentParameter(59, "Name", "Input.ConfirmPassword");
                    formBuilder.AddComponentParameter(60, "Class", "form-control");
                    formBuilder.AddComponentParameter(61, "AutoComplete", "new-password");
                    formBuilder.AddComponentParameter(62, "Required", true);
                    formBuilder.AddComponentParameter(63, "Placeholder", "Please confirm your new password.");
                    formBuilder.AddComponentParameter(64, "Label", "Confirm password");
                    formBuilder.AddComponentParameter(65, "Style", "width: 100%");
                    formBuilder.AddComponentParameter(66, "Value", Input.ConfirmPassword);
                    formBuilder.AddComponentParameter(67, "ValueChanged",
                        EventCallback.Factory.Create<string>(this, (string value) => { Input.ConfirmPassword = value; }));
                    formBuilder.AddComponentParameter(68, "ValueExpression", (Expression<Func<string>>)(() => Input.ConfirmPassword));
                    formBuilder.CloseComponent();
                    formBuilder.AddMarkupContent(69, "\r\n            ");
                    formBuilder.OpenComponent<FluentValidationMessage<string>>(70);
                    formBuilder.AddComponentParameter(71, "For", (Expression<Func<string>>)(() => Input.ConfirmPassword));
                    formBuilder.AddComponentParameter(72, "class", "text-danger");
                    formBuilder.CloseComponent();
                    formBuilder.AddMarkupContent(73, "\r\n            ");

                    formBuilder.OpenComponent<FluentButton>(74);
                    formBuilder.AddComponentParameter(75, "Type", (ButtonType?)ButtonType.Submit);
                    formBuilder.AddComponentParameter(76, "Appearance", (Appearance?)Appearance.Accent);
                    formBuilder.AddComponentParameter(77, "Style", "width: 100%;");
                    formBuilder.AddAttribute(78, "ChildContent", (RenderFragment)(buttonBuilder => buttonBuilder.AddContent(79, "Update password")));
                    formBuilder.CloseComponent();
                }));
                itemBuilder.CloseComponent();
            }));
            gridBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Posted form model; DataAnnotationsValidator checks these attributes, while the configured
    /// password rules are added separately through messageStore.
    /// </summary>
    private sealed class InputModel
    {
        [Required]
        [DataType(DataType.Password)]
        [Display(Name = "Current password")]
        public string OldPassword { get; set; } = "";

        [Required]
        [DataType(DataType.Password)]
        [Display(Name = "New password")]
        public string NewPassword { get; set; } = "";

        /// <summary>
        /// Compare fails whenever the text differs from NewPassword, e.g. "abc1" against "abc2"
        /// gives the mismatch message.
        /// </summary>
        [DataType(DataType.Password)]
        [Display(Name = "Confirm new password")]
        [Compare(nameof(NewPassword), ErrorMessage = "The new password and confirmation password do not match.")]
        public string ConfirmPassword { get; set; } = "";
    }
}
