/*
 * Record for one news item: link id, heading, story text and publish time.
 */
using System;

namespace ZenroRo.Elite.TotalClient.Abstractions.ElitePlus.LiveData
{
	public record LiveDataNewsResponseItemDTO(string? LinkId, string? Heading, string? Story, DateTime Published);
}
