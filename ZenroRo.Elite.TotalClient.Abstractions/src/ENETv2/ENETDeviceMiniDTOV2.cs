/*
 * Immutable summary of an ENET device with its UUID, name, code and IP address, set only through
 * object initializers.
 */
namespace ZenroRo.Elite.TotalClient.Abstractions.ENETv2;

public record ENETDeviceMiniDTOV2()
{
	/// <summary>
	/// None of these strings has a default, so any property left out of the initializer stays null.
	/// </summary>
	public string ENETUUID { get; init; }
	public string ENETName { get; init; }
	public string ENETCode { get; init; }
	public string ENETIPAddress { get; init; }
}
