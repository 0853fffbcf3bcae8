/*
 * Renders the control panel's landing page: a responsive grid of two navigation widgets, one
 * leading to backup and restore and one to system reset, followed by a service toggle button for
 * the ECM Host. The render tree is built directly with RenderTreeBuilder calls. The toggle button
 * is wrapped in an error boundary, so a failure inside it is shown as an error message bar in
 * place of the button. A toast reminding the user about admin privileges is raised when the
 * component initializes.
 */
using ZALNOTOR.ControlPanel.UI.Components.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;
using Icons = Microsoft.FluentUI.AspNetCore.Components.Icons;

namespace ZALNOTOR.ControlPanel.UI.Components.Pages;
/// <summary>
/// Represents the Index Blazor component.
/// </summary>
[Route("/")]
public class Index : ComponentBase
{
    #region Injections
    [Inject]
    private IToastService ToastService { get; set; } = null!;
    #endregion

    /// <summary>
    /// OnInitialized runs once per component instance, so the reminder toast appears each time a
    /// new instance of this page is created.
    /// </summary>
    protected override void OnInitialized()
    {
        ToastService.ShowInfo("ECM Control Panel must be ran with admin privileges.");
        base.OnInitialized();
    }

    /// <summary>
    /// Sequence numbers passed to the builders are kept distinct and constant, because Blazor's
    /// diffing matches frames by them; reusing or reordering them would make updates patch the
    /// wrong elements.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FluentGrid>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(grid =>
        {
            grid.OpenComponent<FluentGridItem>(2);
            // Column spans on a 12-column grid: full width on extra-small screens, half on small,
            // one third from medium up, so the two widgets sit side by side from the small
            // breakpoint.
            grid.AddComponentParameter(3, "xs", (int?)12);
            grid.AddComponentParameter(4, "sm", (int?)6);
            grid.AddComponentParameter(5, "md", (int?)4);
            grid.AddAttribute(6, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<OverviewWidget>(7);
                item.AddComponentParameter(8, "OverviewWidgetColor", Color.Accent);
                item.AddComponentParameter(9, "OverviewWidgetDescription", "Backup And Restore");
                item.AddComponentParameter(10, "OverviewWidgetIcon", (Icon)new Icons.Regular.Size20.ArrowBidirectionalUpDown());
                item.AddComponentParameter(11, "OverviewWidgetDestination", "backupandrestore");
                item.AddComponentParameter(12, "OverviewWidgetWidth", "150px");
                item.CloseComponent();
            }));
            grid.CloseComponent();

            grid.OpenComponent<FluentGridItem>(13);
            grid.AddComponentParameter(14, "xs", (int?)12);
            grid.AddComponentParameter(15, "sm", (int?)6);
            grid.AddComponentParameter(16, "md", (int?)4);
            grid.AddAttribute(17, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<OverviewWidget>(18);
                item.AddComponentParameter(19, "OverviewWidgetColor", Color.Accent);
                item.AddComponentParameter(20, "OverviewWidgetDescription", "System Reset");
                item.AddComponentParameter(21, "OverviewWidgetIcon", (Icon)new Icons.Regular.Size20.ArrowReset());
                // The destination is a relative route, and "systemreset" matches the route of
                // SystemResetPage.
                item.AddComponentParameter(22, "OverviewWidgetDestination", "systemreset");
                item.AddComponentParameter(23, "OverviewWidgetWidth", "150px");
                item.CloseComponent();
            }));
            grid.CloseComponent();
        }));
        builder.CloseComponent();

        // ErrorBoundary catches exceptions thrown by the toggle button while it renders, runs
        // lifecycle methods or handles events, and renders ErrorContent in its place.
        builder.OpenComponent<ErrorBoundary>(24);
        builder.AddAttribute(25, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<ToggleServiceButton>(26);
            content.AddComponentParameter(27, "ServiceLabel", "ECM Host");
            content.CloseComponent();
        }));
        // ErrorContent receives the caught exception and shows only its Message, inside a message
        // bar with the Error intent.
        builder.AddAttribute(28, "ErrorContent", (RenderFragment<Exception>)(error => content =>
        {
            content.OpenComponent<FluentMessageBar>(29);
            content.AddComponentParameter(30, "Intent", (MessageIntent?)MessageIntent.Error);
            content.AddAttribute(31, "ChildContent", (RenderFragment)(message => message.AddContent(32, error.Message)));
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
