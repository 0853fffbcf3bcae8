/*
 * Renders multi-line text as stacked FluentLabel components. Each time parameters are set, Value
 * is split on "\n". Each piece then becomes its own label, which shares the component's Typo and
 * Style, and ChildContent is rendered after the last label.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.FluentUI.AspNetCore.Components;

namespace ZALNOTOR.UI.Components.Components.Common;

public class CENaturalText : ComponentBase
{
    private string[] SplitText = [];

    [Parameter]
    public required string Value { get; set; }

    [Parameter]
    public Typography Typo { get; set; }

    [Parameter]
    public RenderFragment ChildContent { get; set; } = null!;

    [Parameter]
    public string? Style { get; set; }

    protected override void OnParametersSet()
    {
        // Splitting happens once per parameter update rather than on every render. For example,
        // "a\nb" gives two labels and an empty Value gives one empty label. Input split from
        // "\r\n" keeps the "\r" on each line.
        SplitText = Value.Split("\n");


        base.OnParametersSet();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        foreach (var line in SplitText)
        {
            builder.OpenComponent<FluentLabel>(0);
            builder.AddComponentParameter(1, "Typo", Typo);
            builder.AddComponentParameter(2, "Style", Style);
            // Each foreach iteration has a fresh line variable, so every label's fragment shows
            // its own piece of text.
            builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(content => content.AddContent(4, line)));
            builder.CloseComponent();
        }

        // ChildContent comes after all the labels, not between them.
        builder.AddContent(5, ChildContent);
    }
}
