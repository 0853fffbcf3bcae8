/*
 * Fetches news, weather and stock data for a customer ID; news also needs a NewsFeedType.
 */
namespace ZenroRo.Elite.TotalClient.Abstractions.ElitePlus.LiveData;

public interface ILiveDataAPI
{
    Task<LiveDataNewsResponseDTO> GetNewsDataAsync(string customerId, NewsFeedType feedType);
    Task<LiveDataResponseDTO> GetWeatherDataAsync(string customerId);
    Task<LiveDataResponseDTO> GetStockDataAsync(string customerId);
}
