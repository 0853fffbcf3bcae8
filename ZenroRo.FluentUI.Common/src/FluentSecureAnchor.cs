/*
 * Anchor that checks the current user against Policy and Roles on every parameter set and, when
 * the check fails, turns itself into a dimmed link that goes nowhere. IsAuthorizedAsync merges the
 * two strings into one policy and asks IAuthorizationService, passing Resource for resource-based
 * handlers. On failure OnParametersSetAsync removes Href and OnClick, writes the lock title into
 * the attributes, and swaps the icons and appearance. It calls the base only after that, so the
 * base sees the locked values.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.FluentUI.AspNetCore.Components;
using static Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size20;
using System.Security.Claims;

namespace ZenroRo.FluentUI.Common;

public class FluentSecureAnchor : FluentAnchor, IFluentSecureElement
{
	private AuthenticationState currentAuthenticationState;
	private bool? isAuthorized;

	[Parameter]
	public string? Policy { get; set; }

	[Parameter]
	public string? Roles { get; set; }

	[Parameter]
	public string? TitleLocked { get; set; }

	[Parameter]
	public Icon? IconStartLocked { get; set; }

	[Parameter]
	public Icon? IconEndLocked { get; set; } = new LockClosed().WithColor(Microsoft.FluentUI.AspNetCore.Components.Color.FillInverse);

	[Parameter]
	public Appearance AppearanceLocked { get; set; } = Microsoft.FluentUI.AspNetCore.Components.Appearance.Outline;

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

		// Blank Policy and blank Roles mean no requirement, so every user passes without calling
		// the services.
		if (string.IsNullOrWhiteSpace(Policy) && string.IsNullOrWhiteSpace(Roles))
			return true;

		var policy = await AuthorizationPolicy.CombineAsync(
			AuthorizationPolicyProvider,
			new[] { authorizeDataAdapters });

		var authorized = await AuthorizationService.AuthorizeAsync(user, Resource, policy!);
		return authorized.Succeeded;
	}

	protected override async Task OnParametersSetAsync()
	{
		isAuthorized = null;
		// Needs a cascading Task<AuthenticationState> from an ancestor, since awaiting a null task
		// throws; Blazor renders once while these awaits are pending, so the anchor can show
		// unlocked until the check ends.
		currentAuthenticationState = await AuthenticationState;
		var authorized = await IsAuthorizedAsync(currentAuthenticationState.User);
		isAuthorized = authorized;

		if (isAuthorized == false)
		{
			Href = null;
			var additionalAttributesDict = this.AdditionalAttributes?.ToDictionary() ?? new Dictionary<string, object>();
			// With no TitleLocked, Policy "Admin" and Roles null produce "You are not authorized
			// to perform this action. Requires: Admin " with a trailing space.
			TitleLocked = TitleLocked ?? $"You are not authorized to perform this action. Requires: {Policy} {Roles}";
			if (TitleLocked is not null)
			{
				// Remove comes before Add because Dictionary.Add throws on a key already present.
				additionalAttributesDict.Remove("title");
				additionalAttributesDict.Add("title", TitleLocked);
				this.AdditionalAttributes = additionalAttributesDict;
			}
			this.Style = "opacity: var(--disabled-opacity); " + this.Style;
			OnClick = default;
			IconStart = IconStartLocked ?? IconStart;
			IconEnd = IconEndLocked ?? IconEnd;
			Appearance = AppearanceLocked;
		}

		await base.OnParametersSetAsync();
	}
}
