/*
 * Renders a clickable tile: an anchor to OverviewWidgetDestination wrapping a centred horizontal
 * stack of an icon and a text label. All content comes from parameters. If the parent supplies no
 * icon or colour, the tile uses a size-48 ChatEmpty icon and the accent colour. The icon goes
 * through a TypeInference helper whose generic argument comes from the declared type of
 * OverviewWidgetIcon. That declared type is the Icon base class, not the runtime type of the icon
 * passed in.
 */
#pragma warning disable 1591

namespace ZALNOTOR.ControlPanel.UI.Components.Shared
{
    public class OverviewWidget : Microsoft.AspNetCore.Components.ComponentBase
    {
        /// <summary>
        /// Has no default; if it is left null, AddContent writes no text into the label.
        /// </summary>
        [Microsoft.AspNetCore.Components.Parameter] public string OverviewWidgetDescription { get; set; }
        /// <summary>
        /// Default icon used when the parent passes none; a parent value replaces it.
        /// </summary>
        [Microsoft.AspNetCore.Components.Parameter] public Microsoft.FluentUI.AspNetCore.Components.Icon OverviewWidgetIcon { get; set; } = new Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size48.ChatEmpty();
        /// <summary>
        /// Defaults to the accent colour and is always passed to the icon.
        /// </summary>
        [Microsoft.AspNetCore.Components.Parameter] public Microsoft.FluentUI.AspNetCore.Components.Color OverviewWidgetColor { get; set; } = Microsoft.FluentUI.AspNetCore.Components.Color.Accent;
        /// <summary>
        /// Passed straight to the anchor's Href without any checks.
        /// </summary>
        [Microsoft.AspNetCore.Components.Parameter] public string OverviewWidgetDestination { get; set; } = "";
        [Microsoft.AspNetCore.Components.Parameter] public string OverviewWidgetWidth { get; set; } = "";

        protected override System.Threading.Tasks.Task OnInitializedAsync()
        {
            return base.OnInitializedAsync();
        }

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentAnchor>(0);
            __builder.AddComponentParameter(1, nameof(Microsoft.FluentUI.AspNetCore.Components.FluentAnchor.Href), OverviewWidgetDestination);
            __builder.AddAttribute(2, nameof(Microsoft.FluentUI.AspNetCore.Components.FluentAnchor.ChildContent), (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentStack>(3);
                // The flex centring in Style and the two alignment parameters all centre the icon
                // and label inside the anchor.
                __builder2.AddComponentParameter(4, nameof(Microsoft.FluentUI.AspNetCore.Components.FluentStack.Style), "display: flex; justify-content: center");
                __builder2.AddComponentParameter(5, nameof(Microsoft.FluentUI.AspNetCore.Components.FluentStack.Orientation), Microsoft.FluentUI.AspNetCore.Components.Orientation.Horizontal);
                __builder2.AddComponentParameter(6, nameof(Microsoft.FluentUI.AspNetCore.Components.FluentStack.VerticalAlignment), Microsoft.FluentUI.AspNetCore.Components.VerticalAlignment.Center);
                __builder2.AddComponentParameter(7, nameof(Microsoft.FluentUI.AspNetCore.Components.FluentStack.HorizontalAlignment), Microsoft.FluentUI.AspNetCore.Components.HorizontalAlignment.Center);
                __builder2.AddAttribute(8, nameof(Microsoft.FluentUI.AspNetCore.Components.FluentStack.ChildContent), (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    // The colour is wrapped in Nullable to match the helper's signature. Because
                    // it is never null here, the icon always gets OverviewWidgetColor. Sequence
                    // numbers 9, 10 and 11 are used inside the helper.
                    global::__Blazor.ZALNOTOR.ControlPanel.UI.Components.Shared.OverviewWidget.TypeInference.CreateFluentIcon_0(__builder3, 9, 10, new System.Nullable<Microsoft.FluentUI.AspNetCore.Components.Color>(OverviewWidgetColor), 11, OverviewWidgetIcon);
                    __builder3.AddMarkupContent(12, "\r\n        ");
                    __builder3.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentLabel>(13);
                    __builder3.AddAttribute(14, nameof(Microsoft.FluentUI.AspNetCore.Components.FluentLabel.ChildContent), (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                        // AddContent HTML-encodes the description, so markup in it is shown as
                        // text.
                        __builder4.AddContent(15, OverviewWidgetDescription);
                    }
                    ));
                    __builder3.CloseComponent();
                }
                ));
                __builder2.CloseComponent();
            }
            ));
            __builder.CloseComponent();
        }
    }
}

namespace __Blazor.ZALNOTOR.ControlPanel.UI.Components.Shared.OverviewWidget
{
    internal static class TypeInference
    {
        /// <summary>
        /// Same shape as NavMenu's helper, but Color comes before Value in both the parameters and
        /// the sequence numbers, matching the order at the call site.
        /// </summary>
        public static void CreateFluentIcon_0<Icon>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.Nullable<global::Microsoft.FluentUI.AspNetCore.Components.Color> __arg0, int __seq1, Icon __arg1) where Icon : global::Microsoft.FluentUI.AspNetCore.Components.Icon, new()
        {
        __builder.OpenComponent<global::Microsoft.FluentUI.AspNetCore.Components.FluentIcon<Icon>>(seq);
        __builder.AddComponentParameter(__seq0, nameof(global::Microsoft.FluentUI.AspNetCore.Components.FluentIcon<Icon>.Color), __arg0);
        __builder.AddComponentParameter(__seq1, nameof(global::Microsoft.FluentUI.AspNetCore.Components.FluentIcon<Icon>.Value), __arg1);
        __builder.CloseComponent();
        }
    }
}
#pragma warning restore 1591
