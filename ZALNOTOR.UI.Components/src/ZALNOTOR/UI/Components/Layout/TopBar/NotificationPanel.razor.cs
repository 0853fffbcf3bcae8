/*
 * Holds the panel's state and handlers. It loads all notifications from the injected notification
 * service into ListOfNotifs, reloads after each dismissal, and reloads again whenever the service
 * raises NotificationsChanged. The subscription made on initialization is removed only in Dispose,
 * so the component must be disposed to release the handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZenroRo.Core.Tools.AsyncEvent;
using ZenroRo.Elite.TotalClient.Abstractions.NotificationV2;
using Microsoft.AspNetCore.Components;
using Microsoft.FluentUI.AspNetCore.Components;

namespace ZALNOTOR.UI.Components.Layout.TopBar;

public partial class NotificationPanel : ComponentBase, IDialogContentComponent<GlobalState>, IDisposable
{
    private bool disposedValue;

    [Inject]
    INotificationServiceV2 NotificationService { get; set; }

    [Parameter]
    public GlobalState Content { get; set; } = default!;

    IReadOnlyList<NotificationDTOV2> ListOfNotifs { get; set; } = Array.Empty<NotificationDTOV2>();

    protected override async Task OnInitializedAsync()
    {
        NotificationService.NotificationsChanged += NotificationService_NotificationsChanged1;
        // The reload is not awaited. When it finishes, the continuation sends StateHasChanged back
        // through InvokeAsync, so the first render shows an empty list until the data arrives.
        ReloadAsync().ContinueWith(x => InvokeAsync(StateHasChanged));
        await base.OnInitializedAsync();
    }

    async Task ReloadAsync()
    {
        ListOfNotifs = await NotificationService.GetAllNotificationsAsync();
    }

    async Task DismissAll()
    {
        // Sends the UUID of every loaded notification, including ones already dismissed, and then
        // reloads.
        await NotificationService.SetNotificationsClearAsync(ListOfNotifs.Select(x => x.NotificationUUID).ToArray());
        await ReloadAsync();
    }

    async Task Dismiss(NotificationDTOV2 msg)
    {
        await NotificationService.SetNotificationsClearAsync(new[] { msg.NotificationUUID });
        await ReloadAsync();
    }

    protected virtual void Dispose(bool disposing)
    {
        if (!disposedValue)
        {
            if (disposing)
            {
                NotificationService.NotificationsChanged -= NotificationService_NotificationsChanged1;
            }
            disposedValue = true;
        }
    }

    private Task NotificationService_NotificationsChanged1(object sender, NotificationDTOV2[] eventArgs)
    {
        ReloadAsync().ContinueWith(x => InvokeAsync(StateHasChanged));
        return Task.CompletedTask;
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
