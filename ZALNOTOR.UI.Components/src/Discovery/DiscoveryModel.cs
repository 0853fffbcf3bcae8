/*
 * Holds one discovered device as an immutable grid row, with text fields, an optional uptime and a
 * raw byte list. Each ColumnOrdering attribute gives a column header and an order value. MAC
 * address, IPv4, identity and version show by default in the order 10, 15, 20 and 30. All other
 * columns share 100 and start hidden.
 */
namespace ZALNOTOR.UI.Components.Components.Discovery;

using ZenroRo.Core.Tools.Collections;
using ZenroRo.FluentUI.Common.DataGrid.ColumnLayouts;

public class DiscoveryModel
{
	[ColumnOrdering("MAC Address", 10)]
	public string? MACAddress
	{
		get; init;
	}

	[ColumnOrdering("Identity", 20)]
	public string? Identity
	{
		get; init;
	}

	[ColumnOrdering("Version", 30)]
	public string? Version
	{
		get; init;
	}

	[ColumnOrdering("Platform", 100, visibleDefault: false)]
	public string? Platform
	{
		get; init;
	}

	[ColumnOrdering("Uptime", 100, visibleDefault: false)]
	public TimeSpan? Uptime
	{
		get; init;
	}

	[ColumnOrdering("SoftwareID", 100, visibleDefault: false)]
	public string? SoftwareID
	{
		get; init;
	}

	[ColumnOrdering("BoardName", 100, visibleDefault: false)]
	public string? BoardName
	{
		get; init;
	}

	[ColumnOrdering("IPv6Address", 100, visibleDefault: false)]
	public string? IPv6Address
	{
		get; init;
	}

	[ColumnOrdering("InterfaceName", 100, visibleDefault: false)]
	public string? InterfaceName
	{
		get; init;
	}

	[ColumnOrdering("IPv4Address", 15)]
	public string? IPv4Address
	{
		get; init;
	}

	/// <summary>
	/// Starts as an empty list, so it is never null unless an initializer sets it that way.
	/// </summary>
	[ColumnOrdering("Unpack", 100, visibleDefault: false)]
	public ValueList<byte> Unpack
	{
		get; init;
	} = [];
}
