/*
 * Holds an editable copy of a subscription's fields for a form, with required-field rules on the
 * access token and the name. Besides the copied values, it exposes weather, stocks and news as
 * checkbox-style booleans. Each of these reads and rewrites the shared Features list through
 * SetFeatures.
 */
using System.ComponentModel.DataAnnotations;
using ZenroRo.Core.Tools.Collections;
using ZenroRo.Elite.TotalClient.Abstractions.SubscriptionsV2;
using ZenroRo.Elite.TotalClient.Abstractions.ElitePlus.LiveData;

namespace ZALNOTOR.UI.Components.Components.ElitePlus;

#nullable disable
public class SubscriptionDTOMutable
{
    public SubscriptionDTOMutable(SubscriptionDTOV2 subscription)
    {
        SubscriptionAccessToken = subscription.SubscriptionAccessToken;
        SubscriptionName = subscription.SubscriptionName;
        SubscriptionNotes = subscription.SubscriptionNotes;
        SubscriptionIsDefault = subscription.SubscriptionIsDefault;
        SubscriptionCode = subscription.SubscriptionCode;
        // The feed type is passed through ValidOrDefault rather than copied as is.
        NewsFeedType = subscription.NewsFeedType.ValidOrDefault();
        Features = subscription.SubscriptionFeatures;
        SubscriptionIsDisabled = subscription.SubscriptionIsDisabled;
    }

    [Required(ErrorMessage = "Subscription AccessToken is required")]
    public string SubscriptionAccessToken { get; set; }

    [Required(ErrorMessage = "Subscription Name is required")]
    public string SubscriptionName { get; set; }

    public string SubscriptionNotes { get; set; }
    public bool SubscriptionIsDefault { get; set; }
    public string SubscriptionCode { get; set; }
    public ValueList<string> Features { get; set; }
    public bool SubscriptionIsDisabled { get; set; }
    public NewsFeedType NewsFeedType { get; set; }
    /// <summary>
    /// True when Features holds the matching SubscriptionFeatures name. Setting it adds or removes
    /// that name.
    /// </summary>
    public bool weather
    {
        get => Features.Contains(SubscriptionFeatures.Weather);
        set => SetFeatures(SubscriptionFeatures.Weather, value);
    }
    public bool stocks
    {
        get => Features.Contains(SubscriptionFeatures.Stocks);
        set => SetFeatures(SubscriptionFeatures.Stocks, value);
    }
    public bool news
    {
        get => Features.Contains(SubscriptionFeatures.News);
        set => SetFeatures(SubscriptionFeatures.News, value);
    }
    /// <summary>
    /// Drops every copy of Name and re-adds one if value is true. It then stores a new
    /// deduplicated, sorted array, so setting a flag twice leaves one entry and clearing it removes
    /// every entry.
    /// </summary>
    private void SetFeatures(string Name, bool value)
    {
        var s = Features.Where(x => x != Name).ToList();
        if (value) s.Add(Name);
        Features = s.Distinct().OrderBy(x => x).ToArray();
    }


}
#nullable enable
