/*
 * Holds one device log entry as an immutable record for grid display, where each property's
 * attribute supplies a column title and position.
 */
using ZenroRo.Core.Tools.Collections;
using ZenroRo.FluentUI.Common.DataGrid.ColumnLayouts;
using Microsoft.Extensions.Logging;

namespace ZALNOTOR.UI.Components.Components.Devices;

public record DeviceLogListModel
{
    [ColumnOrdering("UUID", 1)]
    public string LogEntryUUID { get; init; } = Guid.NewGuid().ToString();
    [ColumnOrdering("When", 2)]
    public DateTime WhenUTC { get; init; } = DateTime.UtcNow;
    [ColumnOrdering("Log Level", 3)]
    public LogLevel LogLevel { get; init; } = LogLevel.None;

    [ColumnOrdering("Exception Names", 4)]
    public ValueList<string> ExceptionNames { get; init; } = [ ];
    [ColumnOrdering("Log Message", 5)]
    public string LogMessage { get; init; } = string.Empty;
    [ColumnOrdering("Log Category", 5)]
    public required string LogCategory { get; init; } = string.Empty;

    [ColumnOrdering("Exception Messages", 6)]
    public ValueList<string> ExceptionMessages { get; init; } = [ ];
    [ColumnOrdering("Stack Trace", 7)]
    public string StackTrace { get; init; } = string.Empty;
    [ColumnOrdering("Notes", 8)]
    public string Notes { get; init; } = string.Empty;
    [ColumnOrdering("Device UUID", 9)]
    public string DeviceUUID { get; init; } = string.Empty;
}
