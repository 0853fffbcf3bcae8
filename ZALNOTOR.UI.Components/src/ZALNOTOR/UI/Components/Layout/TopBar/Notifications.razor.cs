/*
 * Renders the top-bar notification button: a bell icon under a counter badge whose count and
 * colour reflect the most severe active notifications. Clicking it opens NotificationPanel as a
 * right-aligned panel. Reload queries the injected notification service and stores its results in
 * activecount and color, which BuildRenderTree then reads. The component subscribes to
 * NotificationsChanged on initialization and unsubscribes on Dispose, reloading and re-rendering
 * after each change. It forces interactive server rendering through a private render-mode
 * attribute.
 */
using System;
using System.Threading.Tasks;
using ZenroRo.Core.Tools.AsyncEvent;
using ZenroRo.Elite.TotalClient.Abstractions.NotificationV2;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;
using Icons = Microsoft.FluentUI.AspNetCore.Components.Icons;



namespace ZALNOTOR.UI.Components.Layout.TopBar;

[Notifications.ServerRenderMode]
public class Notifications : ComponentBase, IDisposable
{
    [Inject]
    IDialogService DialogService { get; set; }

    [Inject]
    INotificationServiceV2 NotificationService { get; set; }

    [Parameter] public bool Disabled { get; set; }

    private int activecount;

    private bool disposedValue;

    private Color color = Color.Info;

    protected override Task OnInitializedAsync()
    {
        NotificationService.NotificationsChanged += NotificationService_NotificationsChanged;
        // This call is not awaited. Initialization completes at once with a zero count, and the
        // continuation asks for a re-render through InvokeAsync once the counts are loaded.
        Reload().ContinueWith(x => InvokeAsync(StateHasChanged));
        return base.OnInitializedAsync();
    }

    private Task NotificationService_NotificationsChanged(object sender, NotificationDTOV2[] eventArgs)
    {
        // Returns a completed task right away so the event raiser does not wait for the reload;
        // the re-render follows when the reload finishes.
        Reload().ContinueWith(x => InvokeAsync(StateHasChanged));
        return Task.CompletedTask;
    }

    /// <summary>
    /// Picks the most severe level that has active items: errors win over warnings, and otherwise
    /// the total active count is shown in the success colour. For example, 0 errors and 3 warnings
    /// gives Warning and 3, while 0 errors, 0 warnings and 5 active in total gives Success and 5.
    /// </summary>
    private async Task Reload()
    {
        // Both counts are fetched one after the other, even when the error count alone decides the
        // result.
        var actErrCount = await NotificationService.GetActiveCountForLevelAsync(MessageTypes.Error);
        var actWarnCount = await NotificationService.GetActiveCountForLevelAsync(MessageTypes.Warning);

        if (actErrCount > 0)
        {
            color = Color.Error;
            activecount = actErrCount;
            return;
        }
        else if (actWarnCount > 0)
        {
            color = Color.Warning;
            activecount = actWarnCount;
            return;
        }

        color = Color.Success;
        activecount = await NotificationService.GetActiveCountAsync();
    }

    async Task OpenNotificationCenterAsync()
    {
        var dialog = await DialogService.ShowPanelAsync<NotificationPanel>(new DialogParameters<GlobalState>
        {
            Alignment = HorizontalAlignment.Right,
            Title = "Notifications",
            PrimaryAction = null,
            SecondaryAction = null,
            ShowDismiss = true,
        });

        var result = await dialog.Result;

    }

    protected virtual void Dispose(bool disposing)
    {
        if (!disposedValue)
        {
            if (disposing)
            {
                NotificationService.NotificationsChanged -= NotificationService_NotificationsChanged;
            }
            disposedValue = true;
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Shows an outline bell when nothing is active and a filled bell when activecount is
        // positive.
        Icon icon = new Icons.Regular.Size24.Alert();
        if (activecount > 0)
        {
            icon = new Icons.Filled.Size24.Alert();
        }

        builder.OpenComponent<FluentButton>(0);
        builder.AddComponentParameter(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenNotificationCenterAsync));
        builder.AddComponentParameter(2, "BackgroundColor", "var(--accent-layer-4)");
        builder.AddComponentParameter(3, "Title", "Notification center");
        builder.AddComponentParameter(4, "Disabled", Disabled);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(badge =>
        {
            badge.OpenComponent<FluentCounterBadge>(6);
            badge.AddComponentParameter(7, "Count", (int?)activecount);
            // With Max set to 99 and ShowOverflow true, counts above 99 are shown as an overflow
            // rather than as the exact number.
            badge.AddComponentParameter(8, "Max", (int?)99);
            badge.AddComponentParameter(9, "ShowOverflow", true);
            badge.AddComponentParameter(10, "BackgroundColor", (Color?)color);
            badge.AddComponentParameter(11, "Color", (Color?)Color.Fill);
            badge.AddComponentParameter(12, "Appearance", (Appearance?)Appearance.Accent);
            // Hides the badge when activecount is zero. The lambda ignores its argument and reads
            // the field at the time it is evaluated.
            badge.AddComponentParameter(13, "ShowWhen", (Func<int?, bool>)(i => activecount > 0));
            badge.AddAttribute(14, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<FluentIcon<Icon>>(15);
                content.AddComponentParameter(16, "Value", icon);
                content.AddComponentParameter(17, "Color", (Color?)Color.Neutral);
                content.AddComponentParameter(18, "Title", "Notification center");
                content.CloseComponent();
            }));
            badge.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private sealed class ServerRenderModeAttribute : RenderModeAttribute
    {
        /// <summary>
        /// Passing false to InteractiveServerRenderMode turns off prerendering, so the component
        /// renders only once the interactive server circuit is running.
        /// </summary>
        public override IComponentRenderMode Mode => new InteractiveServerRenderMode(false);
    }
}
