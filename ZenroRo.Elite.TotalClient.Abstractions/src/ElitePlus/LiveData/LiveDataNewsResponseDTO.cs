/*
 * Record for a news response: its feed source, news items and proprietary data string.
 */
namespace ZenroRo.Elite.TotalClient.Abstractions.ElitePlus.LiveData
{
	public record LiveDataNewsResponseDTO(string? FeedSource, LiveDataNewsResponseItemDTO[]? NewsItems, string? DataProprietary);
}
