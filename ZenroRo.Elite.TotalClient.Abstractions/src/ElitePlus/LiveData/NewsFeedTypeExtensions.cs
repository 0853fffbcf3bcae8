/*
 * Turns `NewsFeedType` values and strings into a defined member, falling back to `US` otherwise.
 */
namespace ZenroRo.Elite.TotalClient.Abstractions.ElitePlus.LiveData
{
	public static class NewsFeedTypeExtensions
	{
		public static NewsFeedType ValidOrDefault(this NewsFeedType value)
		{
			if (!Enum.IsDefined(value))
				return NewsFeedType.US;

			return value;
		}

		public static NewsFeedType ParseOrDefault(string value)
		{
			// `TryParse` also accepts numeric text such as "999", so `IsDefined` is needed to
			// reject numbers that match no member. Null or unparseable text also gives `US`.
			if (!Enum.TryParse(value, out NewsFeedType result) || !Enum.IsDefined(result))
				result = NewsFeedType.US;

			return result;
		}
	}
}
