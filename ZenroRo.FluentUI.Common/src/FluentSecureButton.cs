/*
 * Button that runs the Policy/Roles check on every parameter set. When the check fails, it
 * disables itself, drops its click handler, shows the locked icons and appearance, and puts the
 * denial message into Title before the base handles parameters.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;
using static Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size20;
using System.Runtime.CompilerServices;
using System.Security.Claims;
using System.Threading.Tasks;

namespace ZenroRo.FluentUI.Common;

public class FluentSecureButton : FluentButton, IFluentSecureElement
{
	private AuthenticationState currentAuthenticationState;
	private bool? isAuthorized;

	[Parameter]
	public string? Policy { get; set; }

	[Parameter]
	public string? Roles { get; set; }

	[Parameter]
	public string? TitleLocked { get; set; }

	/// <summary>
	/// No initializer, so an unset value is the enum's default rather than the Outline the anchor
	/// uses.
	/// </summary>
	[Parameter]
	public Appearance AppearanceLocked { get; set; }

	[Parameter]
	public Icon? IconStartLocked { get; set; }

	[Parameter]
	public Icon? IconEndLocked { get; set; } = new LockClosed().WithColor(Microsoft.FluentUI.AspNetCore.Components.Color.FillInverse);

	[Parameter]
	public object? Resource { get; set; }

	[CascadingParameter]
	private Task<AuthenticationState>? AuthenticationState { get; set; }

	[Inject]
	private IAuthorizationPolicyProvider AuthorizationPolicyProvider { get; set; }
	[Inject]
	private IAuthorizationService AuthorizationService { get; set; }

	private async Task<bool> IsAuthorizedAsync(ClaimsPrincipal user)
	{
		var authorizeDataAdapters = new AuthorizeDataAdapterMini { Policy = Policy, Roles = Roles };

		// Blank Policy and blank Roles let every user through without touching the authorization
		// services.
		if (string.IsNullOrWhiteSpace(Policy) && string.IsNullOrWhiteSpace(Roles))
			return true;

		// CombineAsync looks up the named policy through the provider and adds the comma-separated
		// roles as a requirement; a policy name the provider doesn't know makes it throw.
		var policy = await AuthorizationPolicy.CombineAsync(
			AuthorizationPolicyProvider,
			[authorizeDataAdapters]);

		var authorized = await AuthorizationService.AuthorizeAsync(user, Resource, policy!);
		return authorized.Succeeded;
	}

	protected override async Task OnParametersSetAsync()
	{
		isAuthorized = null;
		currentAuthenticationState = await AuthenticationState;
		var authorized = await IsAuthorizedAsync(currentAuthenticationState.User);
		isAuthorized = authorized;

		if (isAuthorized == false)
		{
			Disabled = true;
			// IconStartLocked is null unless set, so the original start icon stays, while the lock
			// from IconEndLocked replaces the end icon.
			IconStart = IconStartLocked ?? IconStart;
			IconEnd = IconEndLocked ?? IconEnd;
			Appearance = AppearanceLocked;
			OnClick = default;
			TitleLocked = TitleLocked ?? $"You are not authorized to perform this action. Requires: {Policy} {Roles}";
			Title = TitleLocked ?? Title;
		}

		await base.OnParametersSetAsync();
	}
}
