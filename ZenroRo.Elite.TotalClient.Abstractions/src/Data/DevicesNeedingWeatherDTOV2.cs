/*
 * Positional records pairing a device UUID with its subscription access token, naming devices that
 * need weather, news or stock data.
 */
using ZenroRo.Elite.TotalClient.Abstractions.ElitePlus.LiveData;

namespace ZenroRo.Elite.TotalClient.Abstractions.Data;

// Devices Needing Updates

public record DevicesNeedingWeatherDTOV2(string DeviceUUID, string SubscriptionAccessToken);
public record DevicesNeedingNewsDTOV2(string DeviceUUID, string SubscriptionAccessToken, NewsFeedType NewsFeedType);
public record DevicesNeedingStocksDTOV2(string DeviceUUID, string SubscriptionAccessToken);
