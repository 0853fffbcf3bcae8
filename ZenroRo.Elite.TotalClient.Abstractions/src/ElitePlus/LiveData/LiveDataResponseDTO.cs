/*
 * Record for a live data response: key-value data plus a proprietary data string.
 */
using System.Collections.Generic;

namespace ZenroRo.Elite.TotalClient.Abstractions.ElitePlus.LiveData
{
	public record LiveDataResponseDTO(IReadOnlyDictionary<string, string> Data, string? DataProprietary);
}
