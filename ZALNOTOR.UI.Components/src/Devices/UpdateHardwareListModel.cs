/*
 * Describes one device row for a data grid: each init-only property carries a ColumnOrdering
 * attribute with a header text, an order number and, on some, visibleDefault false. The order
 * numbers do not follow declaration order. Product Version (25) falls between Name (20) and Code
 * (30), and Subscription (100) and Time Zone (101) are declared early but numbered late.
 */
using ZenroRo.Elite.TotalClient.Abstractions.CommonV2;
using ZenroRo.Elite.TotalClient.Abstractions.DeviceV2;
using ZenroRo.Elite.TotalClient.Abstractions.SubscriptionsV2;
using ZenroRo.FluentUI.Common.DataGrid.ColumnLayouts;
using System;

namespace ZALNOTOR.UI.Components.Components.Devices;
/// <summary>
/// As a record, rows compare by property values and can be copied with changes through
/// with-expressions, since every setter is init-only.
/// </summary>
public record UpdateHardwareListModel {
    /// Device Properties
    [ColumnOrdering($"UUID", 10)]
    public string DeviceUUID { get; init; } = string.Empty;

    [ColumnOrdering($"Name", 20, true)]
    public string DeviceName { get; init; } = string.Empty;

    [ColumnOrdering($"Code", 30)]
    public string DeviceCode { get; init; } = string.Empty;

    [ColumnOrdering($"Group Name", 40)]
    public string DeviceGroupName { get; init; } = string.Empty;

    [ColumnOrdering($"Subscription", 100)]
    public string SubscriptionUUID { get; init; } = string.Empty;

    [ColumnOrdering($"Time Zone", 101)]
    public TimeZoneDTO TimeZone { get; init; } = default!;

    /// <summary>
    /// A plain count that stays 0 when not set, and is hidden by default.
    /// </summary>
    [ColumnOrdering($"Total Screen Shots", 60, visibleDefault: false)]
    public int DeviceScreenShotUUIDsLength { get; init; } = default!;

    [ColumnOrdering($"Resolution", 70)]
    public ResolutionDTOV2 Resolution { get; init; } = default!;

    [ColumnOrdering($"Orientation", 80)]
    public ResolutionDTOV2 Orientation { get; init; } = default!;

    [ColumnOrdering($"Aspect Ratio", 90)]
    public ResolutionDTOV2 AspectRatio { get; init; } = default!;

    [ColumnOrdering($"Status", 50)]
    public DeviceStatusV2 DeviceStatus { get; init; } = default!;

    /// <summary>
    /// Each of the three timestamps defaults to DateTime.UtcNow read when the row is built, so a
    /// row made without them shows its creation time rather than a blank.
    /// </summary>
    [ColumnOrdering($"Status Since", 110)]
    public DateTime DeviceStatusSinceUTC { get; init; } = DateTime.UtcNow;

    [ColumnOrdering($"Added", 120)]
    public DateTime AddedUTC { get; init; } = DateTime.UtcNow;

    [ColumnOrdering($"Updated", 130)]
    public DateTime UpdatedUTC { get; init; } = DateTime.UtcNow;

    [ColumnOrdering($"Tags", 140)]
    public string DeviceTags { get; init; } = string.Empty;

    [ColumnOrdering($"Notes", 150)]
    public string DeviceNotes { get; init; } = string.Empty;

    [ColumnOrdering($"IP Address", 160)]
    public string IPAddress { get; init; } = string.Empty;

    [ColumnOrdering($"Device Group UUID", 170)]
    public string DeviceGroupUUID { get; init; } = string.Empty;

    [ColumnOrdering($"Subscription Source", 180, visibleDefault: false)]
    public SubscriptionSourceObjectDTOV2 SubscriptionSource { get; init; } = default!;

    /// <summary>
    /// Unlike the string properties above, this one and the next three default to null through
    /// default!, not to an empty string.
    /// </summary>
    [ColumnOrdering($"Product Version", 25)]
    public string ProductVersion { get; init; } = default!;

    [ColumnOrdering($"Last Locator Code", 200)]
    public string LastLocatorCode { get; init; } = default!;

    [ColumnOrdering($"Executable Path", 210)]
    public string ExecutablePath { get; init; } = default!;

    [ColumnOrdering($"Param Config Filename", 220)]
    public string ParamConfigFilename { get; init; } = default!;

    /// <summary>
    /// Both flags stay false unless set, and both columns start hidden.
    /// </summary>
    [ColumnOrdering($"Unsupported", 230, visibleDefault: false)]
    public bool IsUnsupportedVersion { get; init; } = default!;

    [ColumnOrdering($"Update Needed", 240, visibleDefault: false)]
    public bool IsUpdateAvailable { get; init; } = default!;

    [ColumnOrdering($"Design UUID", 250, visibleDefault: false)]
    public string DesignCollectionUUID { get; init; } = string.Empty;
}
