using ZenroRo.Elite.TotalClient.Abstractions.CommonV2;
using ZenroRo.Elite.TotalClient.DAL.DeviceModel;
using Microsoft.EntityFrameworkCore;

namespace ZenroRo.Elite.TotalClient.SubscriptionsV2
{
    internal partial class SubscriptionServiceV2
    {
        /// <summary>
        /// Keeps one default subscription: every other subscription stops being the default, and
        /// each one changed is reported.
        /// </summary>
        private async Task SubscriptionsForceOnlyOneDefaultExecute(DeviceModelContext db, string defaultSubscriptionUUID, CancellationToken cancellationToken)
        {
            var others = await db.Subscriptions
                .Where(x => x.SubscriptionIsDefault && x.SubscriptionUUID != defaultSubscriptionUUID)
                .ToListAsync(cancellationToken);
            foreach (var other in others)
            {
                other.SubscriptionIsDefault = false;
                other.UpdatedUTC = DateTime.UtcNow;
            }
            await db.SaveChangesAsync(cancellationToken);
            foreach (var other in others)
            {
                OnSubscriptionChanged(other.SubscriptionUUID, CrudOperations.Update);
            }
        }
    }
}
