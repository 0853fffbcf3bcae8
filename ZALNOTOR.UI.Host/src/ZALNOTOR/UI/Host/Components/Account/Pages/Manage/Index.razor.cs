using ZALNOTOR.UI.Host.Components.Account.Shared;
using ZenroRo.Identity.Concrete.Data;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Http;
using Microsoft.FluentUI.AspNetCore.Components;

namespace ZALNOTOR.UI.Host.Components.Account.Pages.Manage;

/// <summary>
///     Manage / the signed-in user's account, with links to the pages that change it
/// </summary>
[Authorize]
[Layout(typeof(ManageLayout))]
[Route("/Account/Manage")]
public class Index : ComponentBase
{
    private ApplicationUser? user;

    [Inject]
    private IdentityUserAccessor UserAccessor { get; set; } = default!;

    [CascadingParameter]
    private HttpContext HttpContext { get; set; } = default!;

    protected override async Task OnInitializedAsync()
    {
        user = await UserAccessor.GetRequiredUserAsync(HttpContext);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder => titleBuilder.AddContent(2, "Account")));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "<h3>Account</h3>\r\n");
        builder.OpenElement(4, "p");
        builder.AddContent(5, $"E-mail: {user?.Email}");
        builder.CloseElement();
        builder.OpenComponent<FluentStack>(6);
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(stackBuilder =>
        {
            stackBuilder.OpenComponent<FluentAnchor>(8);
            stackBuilder.AddComponentParameter(9, "Href", "Account/Manage/ChangePassword");
            stackBuilder.AddAttribute(10, "ChildContent", (RenderFragment)(anchor => anchor.AddContent(11, "Change password")));
            stackBuilder.CloseComponent();
            stackBuilder.OpenComponent<FluentAnchor>(12);
            stackBuilder.AddComponentParameter(13, "Href", "Account/Manage/DeletePersonalData");
            stackBuilder.AddAttribute(14, "ChildContent", (RenderFragment)(anchor => anchor.AddContent(15, "Delete personal data")));
            stackBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
