/*
 * Lets a signed-in user delete their own account, asking for the current password only when the
 * account has one. OnInitializedAsync loads the user and sets requirePassword. That flag decides
 * both whether the password field is rendered and whether OnValidSubmitAsync checks the entered
 * password. A valid submit deletes the user through UserManager, signs out, logs the user id and
 * redirects to this same page. A wrong password only sets the error message shown by StatusMessage
 * and leaves the account in place.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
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
using Microsoft.Extensions.Logging;
using Microsoft.FluentUI.AspNetCore.Components;

namespace ZALNOTOR.UI.Host.Components.Account.Pages.Manage;

/// <summary>
///     Manage / Delete personal data
/// </summary>
[Authorize]
[Layout(typeof(ManageLayout))]
[Route("/Account/Manage/DeletePersonalData")]
public class DeletePersonalData : ComponentBase
{
    /// <summary>
    /// Error text for StatusMessage, set only when the entered password is wrong.
    /// </summary>
    private string? message;

    /// <summary>
    /// Loaded once in OnInitializedAsync and used for the password check, the delete and the id
    /// lookup.
    /// </summary>
    private ApplicationUser? user;
    /// <summary>
    /// True when the account has a password; it gates both the rendered field and the check on
    /// submit.
    /// </summary>
    private bool requirePassword;

    [Inject]
    private ILogger<DeletePersonalData> Logger { get; set; } = default!;

    [Inject]
    private IdentityRedirectManager RedirectManager { get; set; } = default!;

    [Inject]
    private IdentityUserAccessor UserAccessor { get; set; } = default!;

    [Inject]
    private SignInManager<ApplicationUser> SignInManager { get; set; } = default!;

    [Inject]
    private UserManager<ApplicationUser> UserManager { get; set; } = default!;

    [CascadingParameter]
    private HttpContext HttpContext { get; set; } = default!;

    /// <summary>
    /// Filled from the posted Input.Password field of the "delete-user" form.
    /// </summary>
    [SupplyParameterFromForm]
    private InputModel Input { get; set; } = new();

    protected override async Task OnInitializedAsync()
    {
        // Makes sure a model exists before the render and the submit read Input.Password.
        Input ??= new InputModel();

        user = await UserAccessor.GetRequiredUserAsync(HttpContext);
        requirePassword = await UserManager.HasPasswordAsync(user);
    }

    private async Task OnValidSubmitAsync()
    {
        // When the account has no password, CheckPasswordAsync is never called and deletion goes
        // ahead on submit alone.
        if (requirePassword && !await UserManager.CheckPasswordAsync(user, Input.Password))
        {
            message = "Error: Incorrect password.";
            return;
        }

        // A failed delete throws rather than setting message, so sign-out, logging and the
        // redirect are skipped.
        IdentityResult? result = await UserManager.DeleteAsync(user);
        if (!result.Succeeded)
            throw new InvalidOperationException("Unexpected error occurred deleting user.");

        // Signing out after the delete stops the existing cookie from standing for an account that
        // no longer exists.
        await SignInManager.SignOutAsync();

        // The id is read from the in-memory user object, which is still held after the delete.
        string? userId = await UserManager.GetUserIdAsync(user);
        Logger.LogInformation("User with ID '{UserId}' deleted themselves.", userId);

        // The page is marked Authorize and the user has just been signed out, so the reloaded
        // request goes through the app's unauthenticated handling.
        RedirectManager.RedirectToCurrentPage();
    }

    /// <summary>
    /// Sequence numbers are fixed per call site so the renderer can diff trees between renders;
    /// keep them unique and unchanged when editing.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder => titleBuilder.AddContent(2, "Delete Personal Data")));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\r\n\r\n");
        builder.OpenComponent<StatusMessage>(4);
        builder.AddComponentParameter(5, "Message", message);
        builder.CloseComponent();
        builder.AddMarkupContent(6, "\r\n\r\n");
        builder.AddMarkupContent(7, "<h3>Delete Personal Data</h3>\r\n\r\n");
        builder.OpenComponent<FluentGrid>(8);
        builder.AddAttribute(9, "ChildContent", (RenderFragment)(gridBuilder =>
        {
            gridBuilder.OpenComponent<FluentGridItem>(10);
            gridBuilder.AddComponentParameter(11, "sm", 6);
            gridBuilder.AddAttribute(12, "ChildContent", (RenderFragment)(itemBuilder =>
            {
                itemBuilder.AddMarkupContent(13,
                    "<div class=\"alert alert-warning\" role=\"alert\"><p><strong>Deleting this data will permanently remove your account, and this cannot be recovered.</strong></p></div>\r\n        ");
                itemBuilder.OpenComponent<EditForm>(14);
                itemBuilder.AddComponentParameter(15, "Model", Input);
                // FormName identifies this form when posted, so the posted value is bound into
                // Input and OnValidSubmitAsync is run.
                itemBuilder.AddComponentParameter(16, "FormName", "delete-user");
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

                    // Without a password the form holds only the button, matching the skipped
                    // check in OnValidSubmitAsync.
                    if (requirePassword)
                    {
                        formBuilder.OpenComponent<FluentTextFieldPassword>(25);
                        // The Name must match the property path so the posted value binds into
                        // Input.Password.
                        formBuilder.AddComponentParameter(26, "Name", "Input.Password");
                        formBuilder.AddComponentParameter(27, "AutoComplete", "new-password");
                        formBuilder.AddComponentParameter(28, "Required", true);
                        formBuilder.AddComponentParameter(29, "Placeholder", "Please enter your password.");
                        formBuilder.AddComponentParameter(30, "Label", "Password");
                        formBuilder.AddComponentParameter(31, "Style", "width: 100%");
                        formBuilder.AddComponentParameter(32, "Value", Input.Password);
                        formBuilder.AddComponentParameter(33, "ValueChanged",
                            EventCallback.Factory.Create<string>(this, (string value) => { Input.Password = value; }));
                        // ValueExpression names the field for the EditContext so the matching
                        // validation message is keyed to Input.Password.
                        formBuilder.AddComponentParameter(34, "ValueExpression", (Expression<Func<string>>)(() => Input.Password));
                        formBuilder.CloseComponent();
                        formBuilder.AddMarkupContent(35, "\r\n                ");
                        formBuilder.OpenComponent<FluentValidationMessage<string>>(36);
                        formBuilder.AddComponentParameter(37, "For", (Expression<Func<string>>)(() => Input.Password));
                        formBuilder.AddComponentParameter(38, "class", "text-danger");
                        formBuilder.CloseComponent();
                    }

                    formBuilder.OpenComponent<FluentButton>(39);
                    formBuilder.AddComponentParameter(40, "Type", (ButtonType?)ButtonType.Submit);
                    formBuilder.AddComponentParameter(41, "Appearance", (Appearance?)Appearance.Accent);
                    formBuilder.AddComponentParameter(42, "Style", "width: 100%;");
                    formBuilder.AddAttribute(43, "ChildContent", (RenderFragment)(buttonBuilder => buttonBuilder.AddContent(44, "Delete data and close my account")));
                    formBuilder.CloseComponent();
                }));
                itemBuilder.CloseComponent();
            }));
            gridBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Posted form model; Password has no Required attribute, so an empty value passes annotation
    /// validation and is rejected only by CheckPasswordAsync when a password is required.
    /// </summary>
    private sealed class InputModel
    {
        [DataType(DataType.Password)]
        public string Password { get; set; } = "";
    }
}
