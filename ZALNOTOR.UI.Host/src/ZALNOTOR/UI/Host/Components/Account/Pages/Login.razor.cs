/*
 * Serves the login page for local accounts and, when any are registered, external providers. On
 * first load it clears any external sign-in cookie and collects the external authentication
 * schemes. It then renders a form whose valid post calls LoginUser. LoginUser finds the account by
 * email, signs in with the password and redirects according to the result: home, change-password
 * when the default password was used, two-factor, or lockout. The markup is split across
 * BuildGrid, BuildLocalLogin, BuildLoginForm and BuildLoginFields, each handed to the previous as
 * a child-content fragment. All of them read the shared errorMessage, externalLogins and Input
 * state at render time, and settings decide whether the reset and registration links appear.
 */
using ZALNOTOR.UI.Components;
using ZALNOTOR.UI.Host.Components.Account.Shared;
using ZenroRo.FluentUI.Common;
using ZenroRo.Identity.Abstraction;
using ZenroRo.Identity.Concrete.Data;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.FluentUI.AspNetCore.Components;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;

namespace ZALNOTOR.UI.Host.Components.Account.Pages
{
	/// <summary>
	/// Login page
	/// </summary>
	[Layout(typeof(AccountLayout))]
	[Route("/Account/Login")]
	public class Login : ComponentBase
	{
		/// <summary>
		/// User manager
		/// </summary>
		[Inject]
		private UserManager<ApplicationUser> UserManager { get; set; }

		/// <summary>
		/// Redirect manager
		/// </summary>
		[Inject]
		private IdentityRedirectManager RedirectManager { get; set; }

		/// <summary>
		/// Navigation manager
		/// </summary>
		[Inject]
		private NavigationManager NavigationManager { get; set; }

		/// <summary>
		/// Logger
		/// </summary>
		[Inject]
		private ILogger<Login> Logger { get; set; }

		/// <summary>
		/// Sign in manager
		/// </summary>
		[Inject]
		private SignInManager<ApplicationUser> SignInManager { get; set; }

		/// <summary>
		/// ECM User Interface Settings
		/// </summary>
		[Inject]
		private IOptions<ECMUISettings> ECMUISettings { get; set; }

		/// <summary>
		/// HTTP Context
		/// </summary>
		[CascadingParameter]
		private HttpContext HttpContext { get; set; }

		/// <summary>
		/// Supplied form InputModel
		/// </summary>
		[SupplyParameterFromForm]
		private InputModel Input { get; set; } = new();

		/// <summary>
		/// Return url, query string aware
		/// </summary>
		[SupplyParameterFromQuery]
		private string ReturnUrl { get; set; }

		/// <summary>
		/// External logins
		/// </summary>
		private AuthenticationScheme[] externalLogins = [];

		/// <summary>
		/// Error message, if any
		/// </summary>
		private string errorMessage;

		/// <summary>
		/// Identity information control panel service
		/// </summary>
		[Inject]
		private IIdentityInformationControlPanelServiceV2 IdentityInformationControlPanelService { get; set; }

		/// <summary>
		/// On initialized async
		/// </summary>
		/// <returns></returns>
		protected override async Task OnInitializedAsync()
		{
			// Clear the existing external cookie to ensure a clean login process
			if (HttpMethods.IsGet(HttpContext.Request.Method))
			{
				// This runs only for GET. A form submit arrives as a POST, so the external cookie
				// is cleared when the page is first requested, not when the posted credentials are
				// processed.
				await HttpContext.SignOutAsync(IdentityConstants.ExternalScheme);
			}

			// Copies the schemes into an array. An empty result leaves externalLogins empty, and
			// BuildGrid then renders no external column.
			externalLogins = [.. (await SignInManager.GetExternalAuthenticationSchemesAsync())];
		}

		/// <summary>
		/// Login
		/// </summary>
		/// <returns></returns>
		public async Task LoginUser()
		{
			// FindByEmailAsync returns null for an unknown address. That case skips the sign-in
			// attempt and goes straight to the shared error message at the end.
			var user = await UserManager.FindByEmailAsync(Input.Email);
			if (user != null)
			{
				// A found user with a null Email causes an ArgumentNullException here, before any
				// sign-in is attempted.
				ArgumentNullException.ThrowIfNull(user.Email, nameof(user.Email));

				// The user name is used, falling back to the email only when it is null. With
				// lockoutOnFailure set to true, each wrong password counts toward Identity's
				// lockout, which later comes back as IsLockedOut.
				var result = await SignInManager.PasswordSignInAsync(user.UserName ?? user.Email, Input.Password, Input.RememberMe, lockoutOnFailure: true);
				if (result.Succeeded)
				{
					Logger.LogInformation("User, " + user.Email + " logged in.");

					// This check happens only after the password was accepted, and it is given the
					// email and password exactly as typed into the form.
					var defaultUserPassword = IdentityInformationControlPanelService.IsDefaultUserPassword(Input.Email, Input.Password);

					// Check to see if the user is logging in with the default login password.  If they are then redirect them to the change password screen
					if(defaultUserPassword)
                    {
						// The return target is fixed to the root. The ReturnUrl query value is not
						// used by any branch of LoginUser.
						RedirectManager.RedirectTo("/Account/Manage/ChangePassword",new Dictionary<string, object?>
						{
							["returnUrl"] = "/"
						});
					}
					else
					{
						RedirectManager.RedirectTo("/");
					}
				}
				else if (result.RequiresTwoFactor)
				{
					// RememberMe travels to the two-factor page as a query value, alongside the
					// same fixed return target.
					RedirectManager.RedirectTo("Account/LoginWith2fa", new Dictionary<string, object?>
					{
						["returnUrl"] = "/",
						["rememberMe"] = Input.RememberMe
					});
				}
				else if (result.IsLockedOut)
				{
					Logger.LogWarning("User account locked out.");
					RedirectManager.RedirectTo("Account/Lockout");
				}
				else if (result.IsNotAllowed)
				{
					// IsNotAllowed is Identity's result when sign-in is refused by account
					// requirements, for example an unconfirmed email when confirmation is
					// required. This branch only writes a log entry.
					Logger.LogWarning("User is not configured");
				}
				else
				{
					errorMessage = "Error: Invalid login attempt";
				}
			}

			// This line is also reached when no account matched the email, so an unknown address
			// and a wrong password show the same text.
			errorMessage = "Error: Invalid login attempt";
		}

		/// <summary>
		/// Renders the page title and the login grid
		/// </summary>
		/// <param name="builder"></param>
		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.OpenComponent<PageTitle>(0);
			builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Log in")));
			builder.CloseComponent();
			builder.AddMarkupContent(3, "\r\n\r\n");
			builder.AddMarkupContent(4, "<h1>Log in</h1>\r\n");

			builder.OpenComponent<FluentGrid>(5);
			// Each section is a method converted to a RenderFragment, so it runs again on every
			// render and reads the current values of errorMessage, Input and externalLogins.
			builder.AddAttribute(6, "ChildContent", (RenderFragment)BuildGrid);
			builder.CloseComponent();
		}

		/// <summary>
		/// Local login column and, when available, the external login column
		/// </summary>
		/// <param name="grid"></param>
		private void BuildGrid(RenderTreeBuilder grid)
		{
			grid.OpenComponent<FluentGridItem>(7);
			// On extra-small screens the local form spans all 12 grid columns. From small screens
			// up it takes 4 columns, leaving 8 for the external column.
			grid.AddComponentParameter(8, "xs", (int?)12);
			grid.AddComponentParameter(9, "sm", (int?)4);
			grid.AddAttribute(10, "ChildContent", (RenderFragment)BuildLocalLogin);
			grid.CloseComponent();

			if (externalLogins.Length != 0)
			{
				// Numbers 88 to 93 continue after those used by the local-login fragments (7 to
				// 87). This keeps every source position's sequence number distinct and constant
				// between renders.
				grid.OpenComponent<FluentGridItem>(88);
				grid.AddComponentParameter(89, "xs", (int?)12);
				grid.AddComponentParameter(90, "sm", (int?)8);
				grid.AddAttribute(91, "ChildContent", (RenderFragment)(external =>
				{
					external.AddMarkupContent(92, "<h3>Use another service to log in.</h3>\r\n            <hr>\r\n            ");
					external.OpenComponent<ExternalLoginPicker>(93);
					external.CloseComponent();
				}));
				grid.CloseComponent();
			}
		}

		/// <summary>
		/// Status message and the local account form
		/// </summary>
		/// <param name="item"></param>
		private void BuildLocalLogin(RenderTreeBuilder item)
		{
			item.OpenComponent<StatusMessage>(11);
			// errorMessage stays null until LoginUser assigns it. Because it is read at render
			// time, the message reflects the most recent submit.
			item.AddComponentParameter(12, "Message", errorMessage);
			item.CloseComponent();
			item.AddMarkupContent(13, "\r\n        ");

			// In static server rendering the form posts back to this page. FormName "login" routes
			// the post to this form, and the fields bind into Input through
			// SupplyParameterFromForm. OnValidSubmit calls LoginUser only after validation passes.
			item.OpenComponent<EditForm>(14);
			item.AddComponentParameter(15, "Model", Input);
			item.AddComponentParameter(16, "method", "post");
			item.AddComponentParameter(17, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, LoginUser));
			item.AddComponentParameter(18, "FormName", "login");
			// The EditContext argument is ignored. The fragment always renders BuildLoginForm
			// against Input.
			item.AddAttribute(19, "ChildContent", (RenderFragment<EditContext>)(context => BuildLoginForm));
			item.CloseComponent();
		}

		/// <summary>
		/// Form content: validation and the field stack
		/// </summary>
		/// <param name="form"></param>
		private void BuildLoginForm(RenderTreeBuilder form)
		{
			// Activates the Required, EmailAddress and other data-annotation attributes on
			// InputModel. Without it, OnValidSubmit would fire without those checks.
			form.OpenComponent<DataAnnotationsValidator>(20);
			form.CloseComponent();
			form.AddMarkupContent(21, "\r\n            ");
			form.AddMarkupContent(22, "<h2>Use a local account to log in.</h2>\r\n            <hr>\r\n            ");

			form.OpenComponent<FluentValidationSummary>(23);
			form.AddComponentParameter(24, "class", "text-danger");
			form.AddComponentParameter(25, "role", "alert");
			form.CloseComponent();
			form.AddMarkupContent(26, "\r\n            ");

			form.OpenComponent<FluentStack>(27);
			form.AddComponentParameter(28, "Orientation", Orientation.Vertical);
			form.AddAttribute(29, "ChildContent", (RenderFragment)BuildLoginFields);
			form.CloseComponent();
		}

		/// <summary>
		/// Email, password, remember me, submit button and the optional links
		/// </summary>
		/// <param name="fields"></param>
		private void BuildLoginFields(RenderTreeBuilder fields)
		{
			fields.OpenComponent<FluentTextField>(30);
			// The Name matches the property path Input.Email, so a plain form post binds this
			// field into Input.Email.
			fields.AddComponentParameter(31, "Name", "Input.Email");
			fields.AddComponentParameter(32, "AutoComplete", "username");
			fields.AddComponentParameter(33, "Required", true);
			fields.AddComponentParameter(34, "Placeholder", "name@example.com");
			fields.AddComponentParameter(35, "Label", "Email");
			fields.AddComponentParameter(36, "Style", "width: 100%");
			fields.AddComponentParameter(37, "Value", Input.Email);
			// ValueChanged and ValueExpression provide two-way binding when interactive.
			// ValueExpression also identifies the field that the validation message below reports
			// on.
			fields.AddComponentParameter(38, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Input.Email = value));
			fields.AddComponentParameter(39, "ValueExpression", (Expression<Func<string>>)(() => Input.Email));
			fields.CloseComponent();
			fields.AddMarkupContent(40, "\r\n                ");

			fields.OpenComponent<FluentValidationMessage<string>>(41);
			fields.AddComponentParameter(42, "For", (Expression<Func<string>>)(() => Input.Email));
			fields.AddComponentParameter(43, "class", "text-danger");
			fields.CloseComponent();
			fields.AddMarkupContent(44, "\r\n                ");

			fields.OpenComponent<FluentTextFieldPassword>(45);
			fields.AddComponentParameter(46, "Name", "Input.Password");
			fields.AddComponentParameter(47, "AutoComplete", "current-password");
			fields.AddComponentParameter(48, "Required", true);
			fields.AddComponentParameter(49, "Placeholder", "password");
			fields.AddComponentParameter(50, "Label", "Password");
			fields.AddComponentParameter(51, "Style", "width: 100%");
			fields.AddComponentParameter(52, "Value", Input.Password);
			fields.AddComponentParameter(53, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Input.Password = value));
			fields.AddComponentParameter(54, "ValueExpression", (Expression<Func<string>>)(() => Input.Password));
			fields.CloseComponent();
			fields.AddMarkupContent(55, "\r\n                ");

			fields.OpenComponent<FluentValidationMessage<string>>(56);
			fields.AddComponentParameter(57, "For", (Expression<Func<string>>)(() => Input.Password));
			fields.AddComponentParameter(58, "class", "text-danger");
			fields.CloseComponent();
			fields.AddMarkupContent(59, "\r\n                ");

			fields.OpenComponent<FluentCheckbox>(60);
			// An unchecked checkbox sends no value, so RememberMe keeps its default of false.
			fields.AddComponentParameter(61, "Name", "Input.RememberMe");
			fields.AddComponentParameter(62, "Label", "Remember me");
			fields.AddComponentParameter(63, "Value", Input.RememberMe);
			fields.AddComponentParameter(64, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => Input.RememberMe = value));
			fields.AddComponentParameter(65, "ValueExpression", (Expression<Func<bool>>)(() => Input.RememberMe));
			fields.CloseComponent();
			fields.AddMarkupContent(66, "\r\n                ");

			fields.OpenComponent<FluentButton>(67);
			// A submit-type button posts the EditForm, which runs validation and then LoginUser.
			fields.AddComponentParameter(68, "Type", (ButtonType?)ButtonType.Submit);
			fields.AddComponentParameter(69, "Appearance", (Appearance?)Appearance.Accent);
			fields.AddComponentParameter(70, "Style", "width: 100%");
			fields.AddAttribute(71, "ChildContent", (RenderFragment)(button => button.AddContent(72, "Log in")));
			fields.CloseComponent();
			fields.AddMarkupContent(73, "\r\n                ");

			fields.OpenElement(74, "div");

			fields.OpenElement(75, "p");
			// The paragraph element is emitted either way; only the link inside it depends on the
			// setting.
			if (ECMUISettings.Value.Identity.EnablePasswordReset)
			{
				fields.OpenComponent<FluentAnchor>(76);
				fields.AddComponentParameter(77, "Appearance", (Appearance?)Appearance.Hypertext);
				fields.AddComponentParameter(78, "Href", "Account/ForgotPassword");
				fields.AddAttribute(79, "ChildContent", (RenderFragment)(anchor => anchor.AddContent(80, "Forgot your password?")));
				fields.CloseComponent();
			}
			fields.CloseElement();
			fields.AddMarkupContent(81, "\r\n                    ");

			fields.OpenElement(82, "p");
			if (ECMUISettings.Value.Identity.EnableSelfRegistration)
			{
				fields.OpenComponent<FluentAnchor>(83);
				fields.AddComponentParameter(84, "Appearance", (Appearance?)Appearance.Hypertext);
				// The query-string ReturnUrl is carried over to the registration page, the only
				// place this page passes it on.
				fields.AddComponentParameter(85, "Href", NavigationManager.GetUriWithQueryParameters("Account/Register", new Dictionary<string, object?>
				{
					["ReturnUrl"] = ReturnUrl
				}));
				fields.AddAttribute(86, "ChildContent", (RenderFragment)(anchor => anchor.AddContent(87, "Register as a new user")));
				fields.CloseComponent();
			}
			fields.CloseElement();

			fields.CloseElement();
		}

		/// <summary>
		/// Input model.
		/// </summary>
		private sealed class InputModel
		{
			/// <summary>
			/// Email
			/// </summary>
			[Required]
			[EmailAddress]
			public string Email { get; set; } = "";

			/// <summary>
			/// Password
			/// </summary>
			[Required]
			[DataType(DataType.Password)]
			public string Password { get; set; } = "";

			/// <summary>
			/// Remember me
			/// </summary>
			[Display(Name = "Remember me?")]
			public bool RememberMe { get; set; }
		}
	}
}
