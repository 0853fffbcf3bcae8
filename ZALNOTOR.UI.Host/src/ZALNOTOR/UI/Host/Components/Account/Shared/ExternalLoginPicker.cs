using ZenroRo.Identity.Concrete.Data;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Identity;

namespace ZALNOTOR.UI.Host.Components.Account.Shared;

/// <summary>
/// Lists the outside sign-in services the ECM is set up with; the ECM sets up none, so it
/// says so.
/// </summary>
public class ExternalLoginPicker : ComponentBase
{
    [Inject]
    private SignInManager<ApplicationUser> SignInManager { get; set; } = default!;

    private AuthenticationScheme[] externalLogins = [];

    protected override async Task OnInitializedAsync()
    {
        externalLogins = (await SignInManager.GetExternalAuthenticationSchemesAsync()).ToArray();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (externalLogins.Length == 0)
        {
            builder.AddMarkupContent(0, "<p>There are no external authentication services configured.</p>");
            return;
        }

        builder.OpenElement(1, "ul");
        foreach (var provider in externalLogins)
        {
            builder.OpenElement(2, "li");
            builder.AddContent(3, provider.DisplayName ?? provider.Name);
            builder.CloseElement();
        }
        builder.CloseElement();
    }
}
