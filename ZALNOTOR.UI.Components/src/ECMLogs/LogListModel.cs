/*
 * Row model for the log list grid. Each property's ColumnOrdering attribute sets its header text
 * and its position, from 1 to 6, plus three flags defined by that attribute. Category is required,
 * so every object initializer must set it. The other string properties default to empty.
 */
using ZenroRo.FluentUI.Common.DataGrid.ColumnLayouts;
using Microsoft.Extensions.Logging;
using System;

namespace ZALNOTOR.UI.Components.Components.ECMLogs;

public class LogListModel
{
    [ColumnOrdering("UUID", 1, false, false, false)]
    public string LogEntryUUID { get; init; } = string.Empty;

    [ColumnOrdering("When", 2, true, false, true)]
    public DateTime WhenUTC { get; init; }

    [ColumnOrdering("Log Level", 3, false, false, true)]
    public LogLevel LogLevel { get; init; }

    [ColumnOrdering("Details", 4, false, false, true)]
    public string StackTrace{ get; init; } = string.Empty;

    [ColumnOrdering("Message", 5, false, false, true)]
    public string Message { get; init; } = string.Empty;

    [ColumnOrdering("Category", 6, false, false, true)]
    public required string Category { get; init; } = string.Empty;
}
