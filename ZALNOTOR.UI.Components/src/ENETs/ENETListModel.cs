/*
 * Immutable record for one row of an ENET grid. Each property carries a ColumnOrdering attribute
 * giving a header text and a number. String properties default to empty rather than null.
 */
using ZenroRo.FluentUI.Common.DataGrid.ColumnLayouts;

namespace ZALNOTOR.UI.Components.Components.ENETs;

public record ENETListModel
{
    /// <summary>
    /// Unlike the others, this attribute also passes three booleans.
    /// </summary>
    [ColumnOrdering("UUID", 7, false, true, true)]
    public string ENETUUID { get; init; } = string.Empty;
    [ColumnOrdering("Physcial Address", 1)]
    public string PhysicalAddress { get; init; } = string.Empty;
    [ColumnOrdering("Name", 2)]
    public string Name { get; init; } = string.Empty;
    [ColumnOrdering("Code", 3)]
    public string Code {get; init; } = string.Empty;
    [ColumnOrdering("IP Address", 4)]
    public string IPAddress { get; init; } = string.Empty;
    /// <summary>
    /// Ports are held as a single display string rather than as a list of numbers.
    /// </summary>
    [ColumnOrdering("Ports In Use", 5)]
    public string PortsInUse { get; init; } = string.Empty;
    [ColumnOrdering("Number of Devices", 6)]
    public int NumberOfDevices { get; init; }
    [ColumnOrdering("Devices Online", 7)]
    public int DevicesOnline { get; init; }
}
