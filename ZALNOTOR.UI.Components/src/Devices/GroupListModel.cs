using ZenroRo.Core.Tools.Collections;
using ZenroRo.Elite.TotalClient.Abstractions.SubscriptionsV2;
using ZenroRo.FluentUI.Common.DataGrid.ColumnLayouts;

namespace ZALNOTOR.UI.Components.Components.Devices
{
    /// <summary>
    ///     The list view version of a Group.
    /// </summary>
    public record GroupListModel
    {
        /// <summary>
        ///     The Unique ID of this DeviceGroup.
        /// </summary>
        [ColumnOrdering("Group UUID", 10)]
        public string DeviceGroupUUID { get; init; } = default!;

        /// <summary>
        ///     The Name of this DeviceGroup.
        /// </summary>
        [ColumnOrdering("Name", 20, true)]
        public string DeviceGroupName { get; init; } = default!;

        /// <summary>
        ///     The Code of this DeviceGroup.
        /// </summary>
        [ColumnOrdering("Code", 30)]
        public string DeviceGroupCode { get; init; } = default!;

        /// <summary>
        ///     Additional Notes related to this DeviceGroup.
        /// </summary>
        [ColumnOrdering("Notes", 140)]
        public string DeviceGroupNotes { get; init; } = string.Empty;

        /// <summary>
        ///     The Hex Color Code that represents this DeviceGroup (and all Nested Devices).
        /// </summary>
        [ColumnOrdering("Color", 35)]
        public string DeviceGroupColor { get; init; } = "#000000";

        /// <summary>
        ///     The DateTime (in UTC) the Group was Added.
        /// </summary>
        [ColumnOrdering("Added", 60)]
        public DateTime AddedUTC { get; init; }

        /// <summary>
        ///     The DateTime (in UTC) the Group was last Updated.
        /// </summary>
        [ColumnOrdering("Updated", 70)]
        public DateTime UpdatedUTC { get; init; }

        /// <summary>
        ///     Whether or not this Group is the Default Group.
        /// </summary>
        [ColumnOrdering("Is Default", 90, true)]
        public bool DeviceGroupIsDefault { get; init; }

        /// <summary>
        ///     The Array of Devices that are within this Group.
        /// </summary>
        [ColumnOrdering("Devices", 80)]
        public ValueList<string> Devices { get; init; } = [];

        /// <summary>
        ///     The Unique ID of the Subscription this Group belongs to, if any.
        /// </summary>
        [ColumnOrdering("Subscription", 40)]
        public string SubscriptionUUID { get; init; } = null!;

        /// <summary>
        ///     The <see cref="SubscriptionSourceObjectDTOV2" /> this Group belongs to, if any.
        /// </summary>
        [ColumnOrdering("Subscription Source", 110, visibleDefault: false)]
        public SubscriptionSourceObjectDTOV2 SubscriptionSource { get; init; } = null!;
    }
}
