/*
 * Holds one device's fields as an immutable record whose init-only properties are set through
 * object initializers. Each property carries a ColumnOrdering attribute with a caption, a number
 * and three flags. The record type gives value-based equality and supports with-expressions for
 * making changed copies.
 */
using ZenroRo.Elite.TotalClient.Abstractions.SubscriptionsV2;

namespace ZALNOTOR.UI.Components.Components.Devices
{

    /// <summary>
    /// Record equality compares every property, including the three DateTime values captured at
    /// construction. Two instances built from the same data a moment apart are therefore unequal
    /// unless those timestamps are set explicitly.
    /// </summary>
    public record DeviceListModel
    {

        #region Properties

        /// <summary>
        /// The attribute's numeric argument is unique across the record and runs from 10 to 250,
        /// but not in declaration order. Status is 50 and Subscription and Time Zone are 100 and
        /// 101, yet all three are declared before properties numbered 60 to 90.
        /// </summary>
        [ZenroRo.FluentUI.Common.DataGrid.ColumnLayouts.ColumnOrdering("UUID", 10, false, false, false)]
        public string DeviceUUID { get; init; } = string.Empty;

        [ZenroRo.FluentUI.Common.DataGrid.ColumnLayouts.ColumnOrdering("Name", 20, true, false, true)]
        public string DeviceName { get; init; } = string.Empty;

        [ZenroRo.FluentUI.Common.DataGrid.ColumnLayouts.ColumnOrdering("Code", 30, false, false, true)]
        public string DeviceCode { get; init; } = string.Empty;

        [ZenroRo.FluentUI.Common.DataGrid.ColumnLayouts.ColumnOrdering("Group Name", 40, false, false, true)]
        public string DeviceGroupName { get; init; } = string.Empty;

        [ZenroRo.FluentUI.Common.DataGrid.ColumnLayouts.ColumnOrdering("Subscription", 100, false, false, true)]
        public string SubscriptionUUID { get; init; } = string.Empty;

        [ZenroRo.FluentUI.Common.DataGrid.ColumnLayouts.ColumnOrdering("Time Zone", 101, false, false, true)]
        public ZenroRo.Elite.TotalClient.Abstractions.CommonV2.TimeZoneDTO? TimeZone { get; init; } = default!;

        [ZenroRo.FluentUI.Common.DataGrid.ColumnLayouts.ColumnOrdering("Total Screen Shots", 60, false, true, false)]
        public int DeviceScreenShotUUIDsLength { get; init; } = default!;

        [ZenroRo.FluentUI.Common.DataGrid.ColumnLayouts.ColumnOrdering("Resolution", 70, false, false, false)]
        public ZenroRo.Elite.TotalClient.Abstractions.CommonV2.ResolutionDTOV2 Resolution { get; init; } = default!;

        [ZenroRo.FluentUI.Common.DataGrid.ColumnLayouts.ColumnOrdering("Orientation", 80, false, false, false)]
        public ZenroRo.Elite.TotalClient.Abstractions.CommonV2.ResolutionDTOV2 Orientation { get; init; } = default!;

        [ZenroRo.FluentUI.Common.DataGrid.ColumnLayouts.ColumnOrdering("Aspect Ratio", 90, false, false, false)]
        public ZenroRo.Elite.TotalClient.Abstractions.CommonV2.ResolutionDTOV2 AspectRatio { get; init; } = default!;

        [ZenroRo.FluentUI.Common.DataGrid.ColumnLayouts.ColumnOrdering("Status", 50, false, false, true)]
        public ZenroRo.Elite.TotalClient.Abstractions.DeviceV2.DeviceStatusV2 DeviceStatus { get; init; } = default!;

        [ZenroRo.FluentUI.Common.DataGrid.ColumnLayouts.ColumnOrdering("Status Since", 110, false, false, false)]
        public DateTime DeviceStatusSinceUTC { get; init; } = DateTime.UtcNow;

        [ZenroRo.FluentUI.Common.DataGrid.ColumnLayouts.ColumnOrdering("Added", 120, false, false, false)]
        public DateTime AddedUTC { get; init; } = DateTime.UtcNow;

        [ZenroRo.FluentUI.Common.DataGrid.ColumnLayouts.ColumnOrdering("Updated", 130, false, false, false)]
        public DateTime UpdatedUTC { get; init; } = DateTime.UtcNow;

        [ZenroRo.FluentUI.Common.DataGrid.ColumnLayouts.ColumnOrdering("Tags", 140, false, false, false)]
        public string DeviceTags { get; init; } = string.Empty;

        [ZenroRo.FluentUI.Common.DataGrid.ColumnLayouts.ColumnOrdering("Notes", 150, false, false, false)]
        public string DeviceNotes { get; init; } = string.Empty;

        [ZenroRo.FluentUI.Common.DataGrid.ColumnLayouts.ColumnOrdering("IP Address", 160, false, false, false)]
        public string IPAddress { get; init; } = string.Empty;

        [ZenroRo.FluentUI.Common.DataGrid.ColumnLayouts.ColumnOrdering("Device Group UUID", 170, false, false, false)]
        public string DeviceGroupUUID { get; init; } = string.Empty;

        [ZenroRo.FluentUI.Common.DataGrid.ColumnLayouts.ColumnOrdering("Subscription Source", 180, false, true, true)]
        public SubscriptionSourceObjectDTOV2 SubscriptionSource { get; init; } = default!;

        [ZenroRo.FluentUI.Common.DataGrid.ColumnLayouts.ColumnOrdering("Product Version", 190, false, false, false)]
        public string ProductVersion { get; init; } = default!;

        [ZenroRo.FluentUI.Common.DataGrid.ColumnLayouts.ColumnOrdering("Last Locator Code", 200, false, false, true)]
        public string LastLocatorCode { get; init; } = default!;

        [ZenroRo.FluentUI.Common.DataGrid.ColumnLayouts.ColumnOrdering("Executable Path", 210, false, false, false)]
        public string ExecutablePath { get; init; } = default!;

        [ZenroRo.FluentUI.Common.DataGrid.ColumnLayouts.ColumnOrdering("Param Config Filename", 220, false, false, false)]
        public string ParamConfigFilename { get; init; } = default!;

        [ZenroRo.FluentUI.Common.DataGrid.ColumnLayouts.ColumnOrdering("Unsupported", 230, false, true, false)]
        public bool IsUnsupportedVersion { get; init; } = default!;

        [ZenroRo.FluentUI.Common.DataGrid.ColumnLayouts.ColumnOrdering("Update Needed", 240, false, true, false)]
        public bool IsUpdateAvailable { get; init; } = default!;

        [ZenroRo.FluentUI.Common.DataGrid.ColumnLayouts.ColumnOrdering("Design UUID", 250, false, true, false)]
        public string DesignCollectionUUID { get; init; } = string.Empty;

        #endregion

    }

}
