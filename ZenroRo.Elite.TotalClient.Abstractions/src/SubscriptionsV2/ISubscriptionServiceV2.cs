/*
 * Manages subscriptions: create, update, list, fetch one, fetch the default, and remove several at
 * once. Async events report subscription and membership changes. Create and update pass a callback
 * the write-only ISubscriptionUpdateV2, so callers can set fields but cannot read current values
 * through it.
 */
using ZenroRo.Core.Tools.AsyncEvent;

namespace ZenroRo.Elite.TotalClient.Abstractions.SubscriptionsV2;

public interface ISubscriptionUpdateV2
{

    /// <summary>
    /// The identifier is also settable through the writer, so a create or update callback can
    /// assign it along with the other fields.
    /// </summary>
    string SubscriptionUUID { set; }

    string SubscriptionName { set; }
    string SubscriptionCode { set; }
    string SubscriptionAccessToken { set; }


    string SubscriptionNotes { set; }
    bool SubscriptionIsDefault { set; }

    bool SubscriptionIsDisabled { set; }

    /// <summary>
    /// Features and tags are set-only ValueList&lt;string&gt; members, so they are assigned as
    /// whole lists rather than changed item by item.
    /// </summary>
    Core.Tools.Collections.ValueList<string> SubscriptionFeatures { set; }

    Core.Tools.Collections.ValueList<string> SubscriptionTags { set; }

    Elite.TotalClient.Abstractions.ElitePlus.LiveData.NewsFeedType NewsFeedType { set; }
}

public interface ISubscriptionServiceV2 : ISimpleRefreshEvent
{
    event AsyncEventHandler<SubscriptionChangedEventArgDTO[]> SubscriptionChanged;
    event AsyncEventHandler<SubscriptionMembershipChangedEventArgDTO[]> SubscriptionMembershipChanged;

    Task<SubscriptionDTOV2> CreateSubscriptionAsync(Action<ISubscriptionUpdateV2> updateaction, CancellationToken cancellationToken = default);

    Task<SubscriptionDTOV2> GetDefaultSubscriptionOrDefaultAsync(CancellationToken cancellationToken = default);

    Task<SubscriptionDTOV2> UpdateSubscriptionAsync(string SubscriptionUUID, Action<ISubscriptionUpdateV2> updateaction, CancellationToken cancellationToken = default);
    Task<SubscriptionDTOV2[]> GetSubscriptionsAsync(CancellationToken cancellationToken = default);
    Task<SubscriptionDTOV2> GetSubscriptionAsync(string SubscriptionUUID, CancellationToken cancellationToken = default);
    Task RemoveSubscriptionsAsync(string[] SubscriptionUUIDs, CancellationToken cancellationToken = default);
}
