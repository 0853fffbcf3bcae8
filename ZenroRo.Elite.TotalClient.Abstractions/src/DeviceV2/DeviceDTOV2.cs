using System;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using ZenroRo.Core.Tools.Collections;
using ZenroRo.Elite.TotalClient.Abstractions.CommonV2;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2;
using ZenroRo.Elite.TotalClient.Abstractions.SubscriptionsV2;

namespace ZenroRo.Elite.TotalClient.Abstractions.DeviceV2
{
    /// <summary>
    /// A DTO representing a device without full detail.
    /// </summary>
    public record DeviceDTOV2
    {
        /// <summary>
        /// A unique ID for the device.
        /// </summary>
        public string DeviceUUID { get; init; }

        /// <summary>
        /// A collection of the UUIDs of the saved screenshots of the device.
        /// </summary>
        public ValueList<string> DeviceScreenShotUUIDs { get; init; }

        /// <summary>
        /// The name of the device.
        /// </summary>
        public string DeviceName { get; init; }

        /// <summary>
        /// The device code.
        /// </summary>
        public string DeviceCode { get; init; }

        /// <summary>
        /// Any notes from the operator.
        /// </summary>
        public string DeviceNotes { get; init; }

        /// <summary>
        /// The date and time (UTC) the device was added.
        /// </summary>
        public DateTime AddedUTC { get; init; }

        /// <summary>
        /// The last date and time (UTC) the device was updated.
        /// </summary>
        public DateTime UpdatedUTC { get; init; }

        /// <summary>
        /// Device tags.
        /// </summary>
        public ValueList<string> DeviceTags { get; init; } = [];

        /// <summary>
        /// ENet Address.
        /// </summary>
        public Device_NetworkDTOV2 ENet { get; init; }

        /// <summary>
        /// Local address details.
        /// </summary>
        public Device_NetworkWithGatewayDTOV2 LocalNet { get; init; }

        /// <summary>
        /// If the device is assigned to a group, this will have the group ID, otherwise <see cref="CommonConstants.NilValueV2"/>.
        /// </summary>
        public string DeviceGroupUUID { get; init; }

        /// <summary>
        /// A partial structure of the design collection data.
        /// If there is no design assigned this will be null.
        /// </summary>
        public DesignCollectionMiniDTOV2 DesignCollectionMiniDTOV2 { get; init; }

        /// <summary>
        /// The UUID of the associated design collection, if any.
        /// </summary>
        public string DesignCollectionUUID { get; init; }

        /// <summary>
        /// The resolution of the device screeen and design.
        /// </summary>
        public required ResolutionDTOV2 Resolution { get; init; }

        /// <summary>
        /// The status of the device.
        /// </summary>
        public DeviceStatusV2 DeviceStatus { get; init; }

        /// <summary>
        /// The date and time that the device entered its current status (UTC).
        /// </summary>
        public DateTime? DeviceStatusSinceUTC { get; init; }

        /// <summary>
        /// The device's group name for displaying inside a folder structured data-grid.
        /// </summary>
        public string? DeviceGroupName { get; init; }

        /// <summary>
        /// The device's group code for displaying inside a folder structured data-grid.
        /// </summary>
        public string? DeviceGroupCode { get; init; }

        /// <summary>
        /// The device's group notes for displaying inside a folder structured data-grid.
        /// </summary>
        public string? DeviceGroupNotes { get; init; }

        /// <summary>
        /// The device's group color for displaying inside a folder structured data-grid.
        /// </summary>
        public string? DeviceGroupColor { get; init; }

        /// <summary>
        /// If the user has overridden the design collection for the device which they most recently
        /// collected the design collection from, this will be the UUID for that subscription.
        /// Empty if none defined
        /// </summary>
        public string OverriddenSubscriptionUUID { get; init; }

        /// <summary>
        /// Has various properties about where the device has collected its
        /// most recent subscription design collection from.
        /// </summary>
        public SubscriptionSourceObjectDTOV2 SubscriptionSource { get; init; }

        /// <summary>
        /// The device's PI software version. This will be empty for offline
        /// devices or older devices whose PI has become out of date.
        /// </summary>
        public string ProductVersion { get; init; }

        /// <summary>
        /// The device's PI executable path.
        /// This will be empty for offline
        /// devices or older devices whose PI has become out of date.
        /// </summary>
        public string ExecutablePath { get; init; }

        /// <summary>
        /// The device's PI parameter configuration filename. This will be empty for offline
        /// devices or older devices whose PI has become out of date.
        /// </summary>
        public string ParamConfigFilename { get; init; }

        /// <summary>
        /// True if the device PI has passed its update deadline by our service and is
        /// no longer allowed to operate. You may continue to supply the device via
        /// its own cache file, or direct from a Desktop application.
        /// </summary>
        public bool IsUnsupportedVersion { get; init; }

        /// <summary>
        /// True if the device's software is out of date and the administrator
        /// can initiate a re-deployment of a newer version to the device.
        /// </summary>
        public bool IsUpdateAvailable { get; init; }

        /// <summary>
        /// Last-known locator code for the tag.
        /// </summary>
        public int? LastLocatorCode { get; init; }

        /// <summary>
        /// The time-zone on the device.
        /// </summary>
        public TimeZoneDTO TimeZone { get; init; }
    }

}
