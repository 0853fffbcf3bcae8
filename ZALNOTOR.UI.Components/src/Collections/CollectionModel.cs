using ZenroRo.Elite.TotalClient.Abstractions.CommonV2;
using ZenroRo.FluentUI.Common.DataGrid.ColumnLayouts;

namespace ZALNOTOR.UI.Components.Components.Collections
{
    /// <summary>
    /// Structure for holding collection summary data such as naming and content metrics.
    /// </summary>
    /// <param name="DesignCollectionReadonly">The read only status.</param>
    /// <param name="DesignCollectionUUID">The design collection UUID.</param>
    /// <param name="DesignCollectionName">The design collection name.</param>
    /// <param name="DesignCollectionCode">The design collection code.</param>
    /// <param name="DeviceUUIDsLength">The device UUIDs length.</param>
    /// <param name="DeviceScreenShotUUIDsLength">Length of the device screen shot UUIDs.</param>
    /// <param name="Resolution">The resolution.</param>
    /// <param name="Orientation">The orientation.</param>
    /// <param name="AspectRatio">The aspect ratio.</param>
    /// <param name="UpdatedUTC">The design collection updated UTC.</param>
    /// <param name="DesignCollectionBasedOnCollectionUUID">The UUID of the collection this one is based on.</param>
    /// <param name="DesignCollectionNotes">The design collection notes.</param> 
    public class CollectionModel
    {
        /// <summary>
        /// The decimal order 2.01 places Status just after Name (2) and before Code (3) without
        /// renumbering other columns.
        /// </summary>
        [ColumnOrdering("Status", 2.01, false, false, true)] public bool DesignCollectionReadonly { get; init; }
        /// <summary>
        /// Columns are arranged by the numeric order, not by property position, so Date Updated (4)
        /// appears before Total Devices (5).
        /// </summary>
        [ColumnOrdering("Design Library UUID", 1, false, false, false)] public string DesignCollectionUUID { get; init; } = string.Empty;
        [ColumnOrdering("Name", 2, true, false, true)] public string DesignCollectionName { get; init; } = string.Empty;
        [ColumnOrdering("Code", 3, false, false, true)] public string DesignCollectionCode { get; init; } = string.Empty;
        [ColumnOrdering("Total Devices", 5, false, false, true)] public int DeviceUUIDsLength { get; init; }
        [ColumnOrdering("Total Screen Shots", 6, false, false, false)] public int DeviceScreenShotUUIDsLength { get; init; }
        [ColumnOrdering("Resolution", 7, false, false, true)] public ResolutionDTOV2? Resolution { get; init; }
        [ColumnOrdering("Orientation", 8, false, false, true)] public ResolutionDTOV2? Orientation { get; init; }
        [ColumnOrdering("Aspect Ratio", 9, false, false, true)] public ResolutionDTOV2? AspectRatio { get; init; }
        /// <summary>
        /// Defaults to the moment of construction when no value is supplied, so an unset model
        /// shows the current UTC time rather than an empty date.
        /// </summary>
        [ColumnOrdering("Date Updated", 4, false, false, true)] public DateTime UpdatedUTC { get; init; } = DateTime.UtcNow;
        /// <summary>
        /// Unlike the other columns these two use set instead of init, so they can be changed after
        /// the model is created.
        /// </summary>
        [ColumnOrdering("Based On", 11, false, true, true)] public string? DesignCollectionBasedOnCollectionUUID { get; set; }
        [ColumnOrdering("Notes", 12, false, true, true)] public string? DesignCollectionNotes { get; set; }
    }
}
