/*
 * Code-behind for a Blazor overview widget that only declares its parameters: statistic, policy
 * and description text, an icon, a colour, a destination, a width, an appearance and a style.
 * Unset icon and colour fall back to a 48-pixel ChatEmpty icon and the accent colour, the string
 * options fall back to empty strings, and initialization adds nothing to the base lifecycle.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.FluentUI.AspNetCore.Components;
using static Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size20;
using Color = Microsoft.FluentUI.AspNetCore.Components.Color;

namespace ZALNOTOR.UI.Components.Components.Misc;

public partial class OverviewWidget:ComponentBase
{
    [Parameter]
    public string OverviewWidgetStatistic { get; set; }
    
    [Parameter]
    public string OverviewWidgetPolicy { get; set; }

    [Parameter]
    public string OverviewWidgetDescription { get; set; }
    
    [Parameter]
    public Icon OverviewWidgetIcon { get; set; } = new Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size48.ChatEmpty();

    [Parameter]
    public Color OverviewWidgetColor { get; set; } = Color.Accent;
    
    [Parameter]
    public string OverviewWidgetDestination { get; set; } = "";
    
    [Parameter]
    public string OverviewWidgetWidth { get; set; } = "";
    
    /// <summary>
    /// No initializer, so this holds the enum's default value unless the caller sets it.
    /// </summary>
    [Parameter]
    public Appearance OverviewAppearance { get; set; }
    
    [Parameter]
    public string OverviewStyle { get; set; } = "";
    
    protected override Task OnInitializedAsync()
    {
        return base.OnInitializedAsync();
    }
}
