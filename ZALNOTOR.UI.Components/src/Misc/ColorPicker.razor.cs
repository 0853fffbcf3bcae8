/*
 * Holds a color picker's state: the named colors from the drawing service, the current hex code
 * and the selected named entry. Both the native color input and the named-color selection go
 * through BindState. BindState adds unknown hex codes to the list, picks a matching entry and
 * reports whether the hex code changed. Only a change raises ColorChanged and queues a re-render.
 * Blazor runs OnInitialized before OnParametersSet, so ColorList is filled before InitialValue is
 * bound.
 */
using ZenroRo.Drawing.Abstractions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;

namespace ZALNOTOR.UI.Components.Components.Misc;

public partial class ColorPicker
{
    private string SelectionValueColorName;
    private ColorNamesDTO? SelectedColorDTO;

    [Inject]
    private IDrawingServiceV2 CEDrawing { get; set; }

    /// <summary>
    /// Keys are the color entries and values their names; every lookup searches the keys by
    /// HexCode.
    /// </summary>
    private Dictionary<ColorNamesDTO, string> ColorList = [];

    [Parameter]
    public string InitialValue { get; set; } = CEColors.Black.ToString();

    [Parameter]
    public EventCallback<string> ColorChanged { get; set; }


    public string ColorHexCode { get; set; } = CEColors.Black.ToString();

    /// <summary>
    /// Gets or sets the element's id.
    /// </summary>
    [Parameter]
    public String? Id { get; set; }

    /// <summary>
    /// Gets or sets the Label.
    /// </summary>
    [Parameter]
    public String? Label { get; set; }

    /// <summary>
    /// Gets or sets the content displayed inside the Label element.
    /// </summary>
    [Parameter]
    public RenderFragment? LabelTemplate { get; set; }

    [Parameter]
    public virtual String? AriaLabel { get; set; }

    private string EnsureColorListContainsColorReturnNormalizedColorHexCode(string color)
    {
        // For example " #ff0000 " becomes "#FF0000", so later comparisons see one spelling.
        color = color.ToUpper().Trim();

        // The match ignores case and returns the listed entry's HexCode, so a known color keeps
        // the casing stored in the list.
        ColorNamesDTO? x = this.ColorList.Keys.Where(x => String.Equals(x.HexCode, color, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
        if (x == null)
        {
            // An unknown color gets an entry built from its hex code alone, so the picker can
            // still show it as a choice.
            this.ColorList.Add(new ColorNamesDTO(color, color), color);
            return color;
        }
        else
        {
            return x.HexCode;
        }
    }

    protected override void OnParametersSet()
    {
        // Every parameter update rebinds to InitialValue, so the shown color follows the parent's
        // value.
        this.BindState(this.InitialValue);

        base.OnParametersSet();
    }

    private bool BindState(String colorhexcode, string preferredname = null)
    {
        colorhexcode = this.EnsureColorListContainsColorReturnNormalizedColorHexCode(colorhexcode);

        bool changes = false;

        // Only the hex code counts as a change, so picking another name for the same hex code
        // updates the selection but raises no event.
        if (this.ColorHexCode != colorhexcode)
        {
            changes = true;
        }

        this.ColorHexCode = colorhexcode;

        // Relies on the hex code returned above matching an entry exactly; an entry whose name
        // equals preferredname sorts first, otherwise the first matching entry wins.
        this.SelectedColorDTO = this.ColorList.Keys
            .Where(x => x.HexCode == colorhexcode)
            .OrderByDescending(x => String.Equals(x.Name, preferredname, StringComparison.OrdinalIgnoreCase) ? 1 : 0) // sort equal name higher
            .First();

        this.SelectionValueColorName = this.SelectedColorDTO.Name;

        return changes;
    }

    protected override void OnInitialized()
    {
        var l = this.CEDrawing.GetColorNames();

        this.ColorList = l.ToDictionary(s => s, s => s.Name);

        base.OnInitialized();
    }

    private Task UpdateColorFromHTMLColorPickerAsync(ChangeEventArgs e)
    {
        // A null input value falls back to black.
        string colorhexcode = e.Value?.ToString() ?? CEColors.Black;

        if (BindState(colorhexcode))
        {
            // The callback and re-render are started without being awaited.
            _ = this.ColorChanged.InvokeAsync(this.ColorHexCode);
            _ = InvokeAsync(StateHasChanged);
        }

        return Task.CompletedTask;

    }
    private Task SelectedColorChanged(ColorNamesDTO color)
    {
        if (BindState(color.HexCode, color.Name))
        {
            _ = this.ColorChanged.InvokeAsync(this.ColorHexCode);
            _ = InvokeAsync(StateHasChanged);
        }

        return Task.CompletedTask;

    }

}
