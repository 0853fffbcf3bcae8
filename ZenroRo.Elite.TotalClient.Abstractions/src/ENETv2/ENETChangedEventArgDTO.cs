/*
 * Event payload for a changed ENET device: its UUID, the CRUD operation, and the time the record
 * was created.
 */
using ZenroRo.Elite.TotalClient.Abstractions.CommonV2;

namespace ZenroRo.Elite.TotalClient.Abstractions.ENETv2;

public record ENETChangedEventArgDTO(string ENETUUID, CrudOperations Operations)
{
	/// <summary>
	/// Defaults to the UTC time at construction; the init setter lets a caller supply another time
	/// instead.
	/// </summary>
	public DateTime When { get; init; } = DateTime.UtcNow;
};
