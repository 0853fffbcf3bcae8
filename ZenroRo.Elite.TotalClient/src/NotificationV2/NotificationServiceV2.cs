/*
 * Keeps an in-memory, size-capped list of notifications that can be pushed, counted, listed and
 * marked dismissed, and announces changes through two async events. Writes run one at a time under
 * a semaphore and replace the list with a new read-only copy, so readers take no lock and see
 * whole snapshots. Each change hands the affected items to a throttle built with a one-second
 * interval, whose callback raises NotificationsChanged with the combined batch. A handler attached
 * in the constructor forwards every such raise to SomethingChanged with empty arguments.
 */
using ZenroRo.Core.Tools.AsyncEvent;
using ZenroRo.Core.Tools.Throttling;
using ZenroRo.Elite.TotalClient.Abstractions.NotificationV2;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
namespace ZenroRo.Elite.TotalClient.NotificationV2
{
    public class NotificationServiceV2 : INotificationServiceV2, ISimpleRefreshEvent
    {
        /// <summary>
        /// Allows one writer at a time, so a push and a clear cannot both rebuild the list from the
        /// same old snapshot, which would lose one of the two changes.
        /// </summary>
        private readonly SemaphoreSlim SemaphoreSlim = new(1, 1);
        private readonly ILogger<NotificationServiceV2> logger;
        private readonly IServiceProvider serviceProvider;
        private const int MAX_ITEM_TO_KEEP = 150;
        #region Variables
        /// <summary>
        /// Replaced as a whole on each write rather than mutated, which is why the read methods can
        /// enumerate it without taking the semaphore.
        /// </summary>
        private IReadOnlyList<Abstractions.NotificationV2.NotificationDTOV2> _notifications =
            Array.Empty<Abstractions.NotificationV2.NotificationDTOV2>();
        private readonly ThrottleV2<Abstractions.NotificationV2.NotificationDTOV2[]> throtler;
        #endregion
        #region Constructor
        public NotificationServiceV2(ILogger<NotificationServiceV2> logger, IServiceProvider serviceProvider)
        {
            this.logger = logger;
            this.serviceProvider = serviceProvider;
            this.NotificationsChanged += (a, b) =>
                this.SomethingChanged?.InvokeAsync(a, EventArgs.Empty) ?? Task.CompletedTask;
            // The callback receives the arrays passed to RaiseAsync and flattens them, so two
            // pushes gathered together arrive as one batch of two items.
            this.throtler = new ThrottleV2<Abstractions.NotificationV2.NotificationDTOV2[]>(
                TimeSpan.FromMilliseconds(1000), async onChangedNotifications =>
                {
                    var batch = onChangedNotifications.SelectMany(a => a).ToArray();

                    if (this.NotificationsChanged is null)
                        return;

                    await this.NotificationsChanged.InvokeAsync(this, batch);
                }, true);
        }
        #endregion

        /// <summary>
        /// The task from RaiseAsync is discarded, so push and clear return without waiting for
        /// event handlers to run.
        /// </summary>
        private void OnChanged(Abstractions.NotificationV2.NotificationDTOV2[] notifications) =>
            throtler.RaiseAsync(notifications, CancellationToken.None);

        #region Events
        public event AsyncEventHandler<NotificationDTOV2[]>? NotificationsChanged;
        public event AsyncEventHandler? SomethingChanged;
        #endregion
        #region Get Notifications
        /// <summary>
        /// The the active alert count
        /// </summary>
        public Task<int> GetActiveCountAsync(CancellationToken cancellationToken) =>
            Task.FromResult(this._notifications
            .Where(n => !n.IsDismissed)
            .Count()
        );
        /// <summary>
        /// The the active alert count for a specific level
        /// </summary>
        public Task<int> GetActiveCountForLevelAsync(MessageTypes level, CancellationToken cancellationToken) =>
            Task.FromResult(this._notifications
            .Where(n => n.NotificationType == level && !n.IsDismissed)
            .Count()
        );
        /// <summary>
        /// ToList builds a new list, so callers can change it without touching the stored snapshot.
        /// </summary>
        public Task<List<Abstractions.NotificationV2.NotificationDTOV2>> GetAllNotificationsAsync(CancellationToken cancellationToken) =>
           Task.FromResult(this._notifications.ToList());
        #endregion
        #region Push Notifications
        public async Task PushNotificationAsync(string message, MessageTypes level, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(message, "message");
            await this.SemaphoreSlim.WaitAsync();
            try
            {
                var item = new global::ZenroRo.Elite.TotalClient.Abstractions.NotificationV2.NotificationDTOV2
                {
                    NotificationUUID = new global::ZenroRo.Elite.TotalClient.Abstractions.NotificationV2.NotificationUUID(Guid.NewGuid().ToString()),
                    IsDismissed = false,
                    NotificationMessage = message,
                    NotificationType = level,
                    When = DateTime.UtcNow
                };

                // Keeps the newest MAX_ITEM_TO_KEEP entries and appends the new one: with 150
                // stored this gives 151, and the next push trims back to 150 before appending, so
                // the list holds at most 151. Union also drops entries equal to ones already
                // taken, and the new item's fresh GUID makes it distinct.
                _notifications = this._notifications.TakeLast(MAX_ITEM_TO_KEEP).Union([item]).ToList().AsReadOnly();

                #region Raise Event
                OnChanged([item]);
                #endregion
            }
            finally
            {
                this.SemaphoreSlim.Release();
            }
        }
        #endregion
        #region Clear Notification
        public async Task SetNotificationsClearAsync(NotificationUUID[] notifications, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(notifications, "notifications");
            await this.SemaphoreSlim.WaitAsync();
            try
            {
                // ToDictionary throws on duplicate or null UUIDs in the input, and this happens
                // before the list or any event changes.
                Dictionary<string?, NotificationUUID> map = notifications.ToDictionary(x => x.UUID);
                List<NotificationDTOV2> changed = [];
                _notifications = this._notifications.Select(x =>
                {
                    if (map.TryGetValue(x.NotificationUUID.UUID, out var item))
                    {
                        #region Update the item
                        // Items are replaced with dismissed copies instead of being edited; a
                        // match that was already dismissed is copied and reported again.
                        var temp = x with { IsDismissed = true };
                        changed.Add(temp);
                        return temp;
                        #endregion
                    }

                    return x;
                }).ToList().AsReadOnly();
                // Raised even when nothing matched, in which case the throttle receives an empty
                // array.
                OnChanged([.. changed]);
            }
            finally
            {
                this.SemaphoreSlim.Release();
            }
        }
        #endregion
    }
}
