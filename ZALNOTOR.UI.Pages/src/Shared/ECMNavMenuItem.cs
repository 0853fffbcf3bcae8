using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.FluentUI.AspNetCore.Components;

namespace ZALNOTOR.UI.Pages.Shared;

/// <summary>
/// One entry of the main menu: a link, or a group of entries, shown only to users whose roles meet
/// the entry's policy.
/// </summary>
public class ECMNavMenuItem : ComponentBase
{
    [Parameter]
    public required NavItem Value { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Value.Policy is null)
        {
            BuildItem(builder);
            return;
        }

        builder.OpenComponent<AuthorizeView>(0);
        builder.AddComponentParameter(1, "Policy", Value.Policy);
        builder.AddComponentParameter(2, "Authorized", (RenderFragment<AuthenticationState>)(_ => BuildItem));
        builder.CloseComponent();
    }

    private void BuildItem(RenderTreeBuilder builder)
    {
        if (Value is NavGroupItem group)
        {
            builder.OpenComponent<FluentNavGroup>(10);
            builder.AddComponentParameter(11, "Title", group.Title);
            builder.AddComponentParameter(12, "Icon", group.Icon);
            builder.AddComponentParameter(13, "Tooltip", group.Tooltip);
            builder.AddComponentParameter(14, "ChildContent", (RenderFragment)(items =>
            {
                foreach (var item in group.Items)
                {
                    items.OpenComponent<ECMNavMenuItem>(0);
                    items.AddComponentParameter(1, "Value", item);
                    items.CloseComponent();
                }
            }));
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<FluentNavLink>(20);
        builder.AddComponentParameter(21, "Href", Value.Href);
        builder.AddComponentParameter(22, "Match", Value.Match);
        builder.AddComponentParameter(23, "Icon", Value.Icon);
        builder.AddComponentParameter(24, "Tooltip", Value.Tooltip);
        builder.AddComponentParameter(25, "ChildContent", (RenderFragment)(content =>
        {
            content.AddContent(0, Value.Title);
            if (Value.Alert)
            {
                content.OpenComponent<FluentBadge>(1);
                content.AddComponentParameter(2, "Appearance", Appearance.Accent);
                content.AddComponentParameter(3, "ChildContent", (RenderFragment)(badge => badge.AddContent(0, "!")));
                content.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }
}
