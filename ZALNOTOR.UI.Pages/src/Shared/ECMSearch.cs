using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;

namespace ZALNOTOR.UI.Pages.Shared;

/// <summary>
/// Header search box: Enter opens the first menu page whose title holds the text typed.
/// </summary>
public class ECMSearch : ComponentBase
{
    [Inject]
    private ECMNavProvider NavProvider { get; set; } = default!;

    [Inject]
    private NavigationManager NavigationManager { get; set; } = default!;

    [Parameter]
    public bool Disabled { get; set; }

    private string? text;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FluentSearch>(0);
        builder.AddComponentParameter(1, "Disabled", Disabled);
        builder.AddComponentParameter(2, "Placeholder", "Search pages");
        builder.AddComponentParameter(3, "Value", text);
        builder.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<string?>(this, value => text = value));
        builder.AddAttribute(5, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyDown));
        // The value is passed on as it is typed, so it is there when Enter goes down.
        builder.AddComponentParameter(6, "Immediate", true);
        builder.CloseComponent();
    }

    private void OnKeyDown(KeyboardEventArgs args)
    {
        if (args.Key != "Enter" || string.IsNullOrWhiteSpace(text))
        {
            return;
        }

        var match = Flatten(NavProvider.NavMenuItems)
            .FirstOrDefault(x => x.Href is not null && x.Title.Contains(text.Trim(), StringComparison.OrdinalIgnoreCase));
        if (match?.Href is not null)
        {
            NavigationManager.NavigateTo(match.Href);
        }
    }

    private static IEnumerable<NavItem> Flatten(IEnumerable<NavItem> items) =>
        items.SelectMany(x => x is NavGroupItem group ? Flatten(group.Items) : [x]);
}
