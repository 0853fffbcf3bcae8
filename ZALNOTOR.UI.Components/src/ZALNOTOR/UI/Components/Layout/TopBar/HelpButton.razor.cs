/*
 * Renders a stealth-styled help button that toggles the shared help-list flag held in the injected
 * CEGlobalState. The Disabled parameter is passed straight through to the button.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;
using Icons = Microsoft.FluentUI.AspNetCore.Components.Icons;


namespace ZALNOTOR.UI.Components.Layout.TopBar;

public class HelpButton : ComponentBase
{
    [Inject]
    CEGlobalState CEGlobalState { get; set; }

    [Parameter] public bool Disabled { get; set; }

    async Task OnHelpClicked()
    {
        // Reads the current flag and writes its negation, so each click flips the help list open
        // or closed. The setter is awaited, so an exception from it propagates out of the click
        // handler.
        await CEGlobalState.SetShowHelpListAsync(!CEGlobalState.ShowHelpList);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FluentButton>(0);
        builder.AddComponentParameter(1, "Title", "Help");
        builder.AddComponentParameter(2, "IconStart", (Icon)new Icons.Regular.Size20.QuestionCircle());
        builder.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnHelpClicked));
        builder.AddComponentParameter(4, "Appearance", (Appearance?)Appearance.Stealth);
        builder.AddComponentParameter(5, "Disabled", Disabled);
        builder.CloseComponent();
    }
}
