/*
 * Extends the secure button to show an image above the button. When no image source is given, it
 * shows an "Awaiting Screenshot..." label with a progress ring instead. Before each render, the
 * parameter hooks add "overlay-button" to the CSS class and decide from ImgSrc whether the image
 * is shown. Below that, the base button's own RenderButton fragment is drawn. While loading and
 * with no start or end icon, it is wrapped in a span with a progress ring.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;
using Microsoft.FluentUI.AspNetCore.Components.Utilities;

using System.Threading.Tasks;

namespace ZenroRo.FluentUI.Common;

public class FluentImageSecureButton : global::ZenroRo.FluentUI.Common.FluentSecureButton
{
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "image-container");
        __builder.AddAttribute(2, "b-ljhzk7wxfk");
        __builder.OpenComponent<global::Microsoft.FluentUI.AspNetCore.Components.FluentStack>(3);
        __builder.AddComponentParameter(4, "HorizontalAlignment", (object?)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.FluentUI.AspNetCore.Components.HorizontalAlignment>(global::Microsoft.FluentUI.AspNetCore.Components.HorizontalAlignment.Center));
        __builder.AddComponentParameter(5, "VerticalAlignment", (object?)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.FluentUI.AspNetCore.Components.VerticalAlignment>(global::Microsoft.FluentUI.AspNetCore.Components.VerticalAlignment.Center));
        __builder.AddAttribute(6, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
        {
            // ShowImage is recomputed from ImgSrc in OnParametersSetAsync.
            if (ShowImage)
            {
                __builder2.OpenElement(7, "img");
                __builder2.AddAttribute(8, "src", ImgSrc);
                __builder2.AddAttribute(9, "b-ljhzk7wxfk");
                __builder2.CloseElement();
            }
            else
            {
                __builder2.OpenComponent<global::Microsoft.FluentUI.AspNetCore.Components.FluentSpacer>(10);
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(11, "\r\n                ");
                __builder2.OpenComponent<global::Microsoft.FluentUI.AspNetCore.Components.FluentLabel>(12);
                __builder2.AddAttribute(13, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
                {
                    __builder3.AddContent(14, "Awaiting Screenshot...");
                }
                ));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(15, "\r\n                <br b-ljhzk7wxfk>\r\n                ");
                __builder2.OpenComponent<global::Microsoft.FluentUI.AspNetCore.Components.FluentProgressRing>(16);
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(17, "\r\n            ");
                __builder2.OpenComponent<global::Microsoft.FluentUI.AspNetCore.Components.FluentSpacer>(18);
                __builder2.CloseComponent();
            }

            // The base class's CustomStyle content is emitted between the image area and the
            // button.
            __builder2.AddContent(19, CustomStyle);

            // The overlay span with its extra progress ring is used only under the conditions in
            // MyLoadingOverlay.
            if (MyLoadingOverlay)
            {
                __builder2.OpenElement(20, "span");
                // When Class is null, concatenation yields " loading-button", so the span always
                // carries the loading-button class.
                __builder2.AddAttribute(21, "class", Class + " loading-button");
                __builder2.AddAttribute(22, "style", Style);
                __builder2.AddAttribute(23, "b-ljhzk7wxfk");
                // This is the same button fragment as the plain branch; only the wrapping span and
                // ring differ.
                __builder2.AddContent(24, _MyrenderButton);
                __builder2.AddMarkupContent(25, "\r\n            ");
                __builder2.OpenComponent<global::Microsoft.FluentUI.AspNetCore.Components.FluentProgressRing>(26);
                __builder2.CloseComponent();
                __builder2.CloseElement();
            }
            else
            {
                __builder2.AddContent(27, _MyrenderButton);
            }
        }
        ));
        __builder.CloseComponent();
        __builder.CloseElement();
    }

    [Parameter]
    public string? ImgSrc { get; set; }

    /// <summary>
    /// Starts true and is overwritten on every parameter set.
    /// </summary>
    private bool ShowImage = true;

    protected override void OnParametersSet()
    {
        // Appends only when the substring is absent, so repeated parameter sets do not stack
        // duplicates. For example, null becomes " overlay-button", "primary" becomes "primary
        // overlay-button", and a class already containing it is left alone.
        if (Class == null || !Class.Contains("overlay-button"))
        {
            Class = Class + " overlay-button";
        }

        // The base runs after the class is adjusted, so it sees the class with "overlay-button"
        // added.
        base.OnParametersSet();
    }

    protected override async Task OnParametersSetAsync()
    {
        // The image is shown whenever ImgSrc is non-blank; no request is made to check the
        // address.
        if (IsImageUrlAccessible(ImgSrc))
        { ShowImage = true; }
        else
        { ShowImage = false; }

        await base.OnParametersSetAsync();
    }

    private bool IsImageUrlAccessible(string url)
    {
        return !string.IsNullOrWhiteSpace(url);
    }

    /// <summary>
    /// Exposes the base class's RenderButton fragment so it can be placed inside this component's
    /// own layout.
    /// </summary>
    RenderFragment _MyrenderButton => RenderButton;

    /// <summary>
    /// True only while the base reports Loading and neither IconStart nor IconEnd is set.
    /// </summary>
    private bool MyLoadingOverlay => base.Loading && IconStart == null && IconEnd == null;
}
