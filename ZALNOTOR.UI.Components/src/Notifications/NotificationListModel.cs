/*
 * Holds one notification as an immutable row for a data grid, with each property tagged by a
 * column attribute carrying a header label, an order number and, for some, a visibleDefault flag.
 */
using ZALNOTOR.UI.Components.Components.Notifications;
using ZenroRo.Elite.TotalClient.Abstractions.NotificationV2;
using ZenroRo.FluentUI.Common.DataGrid.ColumnLayouts;

namespace ZALNOTOR.UI.Components.Components.Notifications;
public record class NotificationListModel
{
    [ColumnOrdering("Notification UUID", 0, visibleDefault: true)]
    public NotificationUUID notifUUID { get; init; }

    [ColumnOrdering("Notification UUID", 1, visibleDefault: true)]
    public string NotificationUUID { get; init; }

    [ColumnOrdering("Type", 3)]
    public MessageTypes NotificationType { get; init; }

    [ColumnOrdering("Message", 4)]
    public string NotificationMessage { get; init; }

    [ColumnOrdering("Dismissed", 5, visibleDefault: true)]
    public bool IsDismissed { get; init; }

    /// <summary>
    /// Time is declared last but carries order number 2, which places it between the UUID entries
    /// (0 and 1) and Type (3).
    /// </summary>
    [ColumnOrdering("Time", 2, visibleDefault: true)]
    public DateTime When { get; init; }
}
