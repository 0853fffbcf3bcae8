/*
 * Stores notifications with a severity, lists all of them, and clears them by identifier. It
 * counts active notifications overall or for one severity, and raises an async event with changed
 * notifications.
 */
using ZenroRo.Core.Tools.AsyncEvent;

namespace ZenroRo.Elite.TotalClient.Abstractions.NotificationV2;

public interface INotificationServiceV2 : ISimpleRefreshEvent
{
    Task PushNotificationAsync(string message, MessageTypes level, CancellationToken cancellationToken = default);

    Task<List<NotificationDTOV2>> GetAllNotificationsAsync(CancellationToken cancellationToken = default);

    Task SetNotificationsClearAsync(NotificationUUID[] notificationUUID, CancellationToken cancellationToken = default);

    Task<int> GetActiveCountAsync(CancellationToken cancellationToken = default);
    Task<int> GetActiveCountForLevelAsync(MessageTypes notificationType, CancellationToken cancellationToken = default);

    event AsyncEventHandler<NotificationDTOV2[]> NotificationsChanged;
}

public enum MessageTypes
{
    Info,
    Warning,
    Error,
    Success,
    // Names the jobs and screens use for the same four levels.
    Information = Info,
    Event = Info,
    WarningWithLog = Warning,
    ErrorWithLog = Error,
    /// <summary>
    /// Aliases share their base value, so PingDeviceOffline == Warning is true and a stored value
    /// cannot tell them apart. Enum.ToString on such a value may return any name that shares it.
    /// </summary>
    PingDeviceOffline = Warning,
    PingDeviceOnline = Success
}
