/*
 * Nav link for users who pass the Policy/Roles check, where blank Policy and Roles let every user
 * through. On failure it is disabled, loses its Href and click handler, shows a lock icon and
 * carries a denial message as its title attribute. The check runs again on every parameter set,
 * before the base handler.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;
using static Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size20;
using System.Security.Claims;

namespace ZenroRo.FluentUI.Common;

public class FluentSecureNavLink : FluentNavLink, IFluentSecureElement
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

		if (string.IsNullOrWhiteSpace(Policy) && string.IsNullOrWhiteSpace(Roles))
			return true;

		// Passing Resource lets resource-based handlers inspect the item; CombineAsync throws if
		// Policy names a policy the provider can't find.
		var policy = await AuthorizationPolicy.CombineAsync(
			AuthorizationPolicyProvider,
			new[] { authorizeDataAdapters });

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
			Href = null;
			var additionalAttributesDict = this.AdditionalAttributes?.ToDictionary() ?? new Dictionary<string, object>();
			// Example: Roles "Admin,Editor" with no Policy gives "...Requires:  Admin,Editor",
			// with two spaces where the empty Policy is interpolated.
			TitleLocked = TitleLocked ?? $"You are not authorized to perform this action. Requires: {Policy} {Roles}";
			if (TitleLocked is not null)
			{
				additionalAttributesDict.Remove("title");
				additionalAttributesDict.Add("title", TitleLocked);
				this.AdditionalAttributes = additionalAttributesDict;
			}
			Disabled = true;
			// The second write wins, so the lock icon replaces Icon unless IconEndLocked is null,
			// and IconStartLocked then applies only in that case.
			Icon = IconStartLocked ?? Icon;
			Icon = IconEndLocked ?? Icon;
			OnClick = default;
		}

		await base.OnParametersSetAsync();
	}
}
