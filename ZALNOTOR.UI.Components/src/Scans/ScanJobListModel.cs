/*
 * Describes one scan job as a row for a data grid. Each property carries a ColumnOrdering
 * attribute that gives its column header text and its position, from 1 to 12. The properties are
 * init-only, so a row is filled once when it is built and is not changed afterwards.
 */
using ZenroRo.Elite.TotalClient.Abstractions.Jobs;
using ZenroRo.FluentUI.Common.DataGrid;
using ZenroRo.FluentUI.Common.DataGrid.ColumnLayouts;
using System;

namespace ZALNOTOR.UI.Components.Components.Scans
{
    public class ScanJobListModel
    {
        /// <summary>
        /// Defaults to an empty string, so this first column is never null even when no UUID is
        /// set.
        /// </summary>
        [ColumnOrdering("Scan Job UUID", order: 1)]
        public string ScanJobUUID { get; init; } = string.Empty;
        [ColumnOrdering("Name", order: 2, true)]
        public string? Name { get; init; }
        [ColumnOrdering("Notes", order: 3)]
        public string? Notes { get; init; }
        [ColumnOrdering("Created", order: 4)]
        public DateTime CreatedUTC { get; init; }
        /// <summary>
        /// Nullable, unlike CreatedUTC, so a row may carry no finish time.
        /// </summary>
        [ColumnOrdering("Finished", order: 5)]
        public DateTime? FinishedUTC { get; init; }
        [ColumnOrdering("Percent Complete", order: 6)]
        public double PercentComplete { get; init; }
        [ColumnOrdering("Number of Addresses", order: 7)]
        public int NumberOfAddresses { get; init; }
        [ColumnOrdering("Number of Ports", order: 8)]
        public int NumberOfPorts { get; init; }
        [ColumnOrdering("Number of New Devices", order: 9)]
        public int NumberOfNewDevices { get; init; }
        [ColumnOrdering("Number of Existing Devices", order: 10)]
        public int NumberOfExistingDevices { get; init; }
        [ColumnOrdering("Number of Missing Devices", order: 11)]
        public int NumberOfMissingDevices { get; init; }
        [ColumnOrdering("Is Running", order: 12)]
        public bool IsRunning { get; init; }
    }
}
