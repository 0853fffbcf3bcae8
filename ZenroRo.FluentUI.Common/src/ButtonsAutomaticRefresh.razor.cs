/*
 * Renders a Refresh button and a Live Refresh switch that act as one refresher over the child
 * refreshers passed in as a parameter. The switch shows the combined automatic-refresh state of
 * the children. Toggling it sends the new value to every child concurrently. The button starts a
 * manual refresh on every child at once. The button is disabled while automatic refresh is on, so
 * manual refresh is offered only while live refresh is off.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;

namespace ZenroRo.FluentUI.Common;

public class ButtonsAutomaticRefresh : ComponentBase, IAutomaticRefresh
{
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<global::Microsoft.FluentUI.AspNetCore.Components.FluentButton>(0);
        __builder.AddComponentParameter(1, "Title", (object?)"When automatic refresh is off, press to refresh display information");
        // The button's Disabled state is read from the combined flag on each render, so it follows
        // the switch without extra state.
        __builder.AddComponentParameter(2, "Disabled", (object?)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(IsEnableAutomaticRefresh));
        __builder.AddComponentParameter(3, "OnClick", (object?)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, ButtonRefreshAsync)));
        __builder.AddComponentParameter(4, "IconStart", (object?)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.FluentUI.AspNetCore.Components.Icon>(new global::Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size20.ArrowClockwise()));
        __builder.AddAttribute(5, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
        {
            __builder2.AddContent(6, "Refresh");
        }
        ));
        __builder.CloseComponent();
        __builder.AddMarkupContent(7, "\r\n");
        __builder.OpenComponent<global::Microsoft.FluentUI.AspNetCore.Components.FluentSwitch>(8);
        __builder.AddComponentParameter(9, "title", (object?)"When enable screen will update automatically");
        __builder.AddComponentParameter(10, "Value", (object?)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(IsEnableAutomaticRefresh));
        // The callback is created with this component as receiver, so after a toggle the component
        // re-renders and reads the children's new combined state.
        __builder.AddComponentParameter(11, "ValueChanged", (object?)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<bool>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(this, SetAutomaticRefreshAsync)));
        __builder.AddAttribute(12, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
        {
            __builder2.AddContent(13, "Live Refresh");
        }
        ));
        __builder.CloseComponent();
    }

    [Parameter]
    public IAutomaticRefresh[]? AutomaticRefreshers { get; set; }

    /// <summary>
    /// The result is true only when every child reports enabled, so a single disabled child makes
    /// the switch read off. All returns true for an empty array, so with zero refreshers the switch
    /// shows on and the button is disabled.
    /// </summary>
    public bool IsEnableAutomaticRefresh => AutomaticRefreshers.All(x => x.IsEnableAutomaticRefresh);

    public async Task<bool> SetAutomaticRefreshAsync(bool value)
    {
        // Task.WhenAll starts every child's update before awaiting any of them, so the children
        // switch concurrently rather than one after another.
        var results = await Task.WhenAll(AutomaticRefreshers.Select(async x => await x.SetAutomaticRefreshAsync(value)));

        // Success is reported only if every child succeeded, for example results [true, false]
        // give false.
        return results.All(x => x);
    }

    private Task ButtonRefreshAsync(MouseEventArgs mouseEventArgs)
    {
        return ManualRefreshDataAsync();
    }

    public Task ManualRefreshDataAsync()
    {
        // The returned task completes once every child has finished, and it is faulted if any
        // child's refresh faulted.
        return Task.WhenAll(AutomaticRefreshers.Select(x => x.ManualRefreshDataAsync()));
    }
}
