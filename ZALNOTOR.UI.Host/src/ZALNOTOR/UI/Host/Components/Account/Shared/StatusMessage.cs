using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Http;
using Microsoft.FluentUI.AspNetCore.Components;

namespace ZALNOTOR.UI.Host.Components.Account.Shared;

/// <summary>
/// Shows the message given, or the one that the previous page left in the status cookie; messages
/// that start with "Error" show as errors.
/// </summary>
public class StatusMessage : ComponentBase
{
    private string? messageFromCookie;

    [Parameter]
    public string? Message { get; set; }

    [CascadingParameter]
    private HttpContext HttpContext { get; set; } = default!;

    private string? DisplayMessage => Message ?? messageFromCookie;

    protected override void OnInitialized()
    {
        messageFromCookie = HttpContext.Request.Cookies[IdentityRedirectManager.StatusCookieName];

        if (messageFromCookie is not null)
        {
            HttpContext.Response.Cookies.Delete(IdentityRedirectManager.StatusCookieName);
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (string.IsNullOrEmpty(DisplayMessage))
        {
            return;
        }

        builder.OpenComponent<FluentMessageBar>(0);
        builder.AddComponentParameter(1, "Intent", DisplayMessage.StartsWith("Error") ? MessageIntent.Error : MessageIntent.Success);
        builder.AddComponentParameter(2, "AllowDismiss", false);
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(content => content.AddContent(0, DisplayMessage)));
        builder.CloseComponent();
    }
}
