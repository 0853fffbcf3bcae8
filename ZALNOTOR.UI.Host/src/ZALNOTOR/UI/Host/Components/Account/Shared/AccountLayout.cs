using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Http;
using Microsoft.FluentUI.AspNetCore.Components;

namespace ZALNOTOR.UI.Host.Components.Account.Shared;

/// <summary>
/// Frame of the account pages. They are rendered on the server without interactivity, so a page
/// reached through interactive navigation is loaded again from the server.
/// </summary>
public class AccountLayout : LayoutComponentBase
{
    [CascadingParameter]
    private HttpContext? HttpContext { get; set; }

    [Inject]
    private NavigationManager NavigationManager { get; set; } = default!;

    protected override void OnParametersSet()
    {
        if (HttpContext is null)
        {
            NavigationManager.Refresh(forceReload: true);
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (HttpContext is null)
        {
            builder.AddMarkupContent(0, "<p>Loading...</p>");
            return;
        }

        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "account-layout");
        builder.AddAttribute(3, "style", "max-width: 960px; margin: 2rem auto; padding: 0 1rem;");
        builder.AddMarkupContent(4, "<h1>Elite Content Manager</h1>");
        builder.OpenComponent<FluentCard>(5);
        builder.AddComponentParameter(6, "ChildContent", Body);
        builder.CloseComponent();
        builder.CloseElement();
    }
}
