/*
 * Shows a warning bar with links to the network ranges list and to a manual IP search, but only
 * when network discovery has found nothing. On initialization it asks the injected discovery
 * service for the discovered items. It sets a flag if the result is null or empty, then asks for a
 * re-render. The render method emits nothing until that flag is set, and both link targets come
 * from the injected navigation service.
 */
namespace ZALNOTOR.UI.Components.Components.Discovery;

using System.Linq;
using System.Threading;

using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using ZenroRo.NetworkDiscovery.Abstractions;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.FluentUI.AspNetCore.Components;

public class AutoDiscoveryWarning : ComponentBase
{
	/// <summary>
	/// Starts false, so renders before the check finishes show nothing, and if the discovery call
	/// throws, the warning stays hidden.
	/// </summary>
	private bool isDiscoveryEmpty = false;

	[Inject]
	private IEliteNavigationService NavigationService { get; set; } = default!;

	[Inject]
	private INetworkDiscoveryService NetworkDiscovery { get; set; } = default!;

	protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
	{
		// When the flag is false the component adds no markup at all.
		if(isDiscoveryEmpty)
		{
			__builder.OpenComponent<FluentMessageBar>(0);
			__builder.AddComponentParameter(1, "Title", "Possible Conflict");
			__builder.AddComponentParameter(2, "Intent", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MessageIntent?>((MessageIntent?)MessageIntent.Warning));
			__builder.AddAttribute(3, "ChildContent", (RenderFragment)(__builder2 =>
			{
				__builder2.AddMarkupContent(4, "\r\n\t\tNothing has been discovered. Check that ECM host's firewall settings and that conflicting programs are not running. For example, WinBox.\r\n\t\tYou may want to try ");
				__builder2.OpenComponent<FluentAnchor>(5);
				__builder2.AddComponentParameter(6, "Appearance", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Appearance?>((Appearance?)Appearance.Hypertext));
				// The link target is resolved on each render from the navigation service for the
				// "Networks" area.
				__builder2.AddComponentParameter(7, "Href", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(NavigationService.GetAreaList("Networks")));
				__builder2.AddComponentParameter(8, "policy", "WellKnownPolicies.Maintenance");
				__builder2.AddAttribute(9, "ChildContent", (RenderFragment)(__builder3 =>
				{
					__builder3.AddContent(10, "View all Network Ranges");
				}
				));
				__builder2.CloseComponent();
				__builder2.AddMarkupContent(11, " or\r\n\t\t");
				__builder2.OpenComponent<FluentAnchor>(12);
				__builder2.AddComponentParameter(13, "Appearance", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Appearance?>((Appearance?)Appearance.Hypertext));
				__builder2.AddComponentParameter(14, "Href", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(NavigationService.GetUriManualScan()));
				__builder2.AddComponentParameter(15, "policy", "WellKnownPolicies.Maintenance");
				__builder2.AddAttribute(16, "ChildContent", (RenderFragment)(__builder3 =>
				{
					__builder3.AddContent(17, "IP Search");
				}
				));
				__builder2.CloseComponent();
			}
			));
			__builder.CloseComponent();
		}
	}

	/// <summary>
	/// Runs the check once per component instance, so later parameter changes do not refresh the
	/// warning.
	/// </summary>
	protected override async Task OnInitializedAsync()
	{
		await CheckDiscoveryStatusAsync();
	}

	private async Task CheckDiscoveryStatusAsync()
	{
		// With CancellationToken.None the request keeps running even if the component goes away.
		var discovered = await NetworkDiscovery.GetDiscoveredAsync(CancellationToken.None);
		// Null and an empty sequence both count as empty: an empty list gives true, a list with
		// one item gives false.
		isDiscoveryEmpty = discovered is null || !discovered.Any();

		// Requests a render so the new flag value takes effect after the awaited call.
		StateHasChanged();
	}
}
