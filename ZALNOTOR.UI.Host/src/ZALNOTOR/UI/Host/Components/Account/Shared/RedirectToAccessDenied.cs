using Microsoft.AspNetCore.Components;

namespace ZALNOTOR.UI.Host.Components.Account.Shared;

/// <summary>
/// Sends a user whom the page's policy refuses to the access denied page.
/// </summary>
public class RedirectToAccessDenied : ComponentBase
{
    [Inject]
    private NavigationManager NavigationManager { get; set; } = default!;

    protected override void OnInitialized()
    {
        NavigationManager.NavigateTo("Account/AccessDenied", forceLoad: true);
    }
}
