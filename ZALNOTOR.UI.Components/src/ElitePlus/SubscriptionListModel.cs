/*
 * Holds one row of the subscription list grid as init-only values, each tagged with a
 * ColumnOrdering header and a number from 1 to 9 in declaration order.
 */
using ZenroRo.FluentUI.Common.DataGrid.ColumnLayouts;

namespace ZALNOTOR.UI.Components.Components.ElitePlus
{
    public class SubscriptionListModel
    {
        /// <summary>
        /// Text properties start as empty strings, so an unset row has blanks rather than null.
        /// </summary>
        [ColumnOrdering("UUID", 1, false, false, false)]
        public string SubscriptionUUID { get; init; } = string.Empty;

        [ColumnOrdering("Name", 2, true)]
        public string SubscriptionName { get; init; } = string.Empty;

        [ColumnOrdering("Code", 3)]
        public string SubscriptionCode { get; init; } = string.Empty;

        /// <summary>
        /// When left unset, these dates keep DateTime.MinValue.
        /// </summary>
        [ColumnOrdering("Added", 4)]
        public DateTime AddedUTC { get; init; }

        [ColumnOrdering("Updated", 5)]
        public DateTime UpdatedUTC { get; init; }

        [ColumnOrdering("Device Count", 6)]
        public int DeviceCount { get; init; }

        [ColumnOrdering("Device Group Count", 7)]
        public int DeviceGroupCount { get; init; }

        [ColumnOrdering("Default", 8)]
        public bool SubscriptionIsDefault { get; init; }

        [ColumnOrdering("Disabled", 9)]
        public bool SubscriptionIsDisabled { get; init; }
    }
}
