/*
 * An error boundary whose fallback is a non-dismissable Fluent UI error bar showing the caught
 * exception's message. It also clears a caught error whenever the parent supplies new parameters.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;

namespace ZALNOTOR.UI.Components.Components;

public class ECMErrorBoundary : ErrorBoundary
{
    protected override void OnInitialized()
    {
        this.Setup();
        base.OnInitialized();
    }

    protected override void OnParametersSet()
    {
        // Recover resets the boundary so the child content renders again, so a parent re-render
        // retries the failed content.
        if (this.CurrentException is not null) this.Recover();
    }

    public void Setup()
    {
        this.ErrorContent = ex => builder =>
        {
            var i = 0;
            builder.OpenComponent<FluentMessageBar>(i++);
            builder.AddAttribute(i++, "Title", "An error occurred while rendering this component.");
            builder.AddAttribute(i++, "Intent", MessageIntent.Error);
            builder.AddAttribute(i++, "AllowDismiss", false);

            builder.AddAttribute(i++, "ChildContent", (RenderFragment)(b => { b.AddContent(i++, ex.Message); }));
            builder.CloseComponent();
        };
    }
}
