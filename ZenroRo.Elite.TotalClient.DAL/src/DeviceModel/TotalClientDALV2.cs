/*
 * Entity records for a design collection and its publications to devices: a collection holds lists
 * of devices, screenshots and publication log entries. Each log entry links a device to a
 * collection and to a replacing collection, storing each link both as a UUID string and as a
 * nullable navigation object.
 */
using Microsoft.EntityFrameworkCore;
using System.Text.Json;

namespace ZenroRo.Elite.TotalClient.DAL.DeviceModel
{
    public record DesignCollectionDALV2 : IDatabaseRecordEF
    {
        required public string DesignCollectionUUID { get; set; }
        public string DesignCollectionName { get; set; } = string.Empty;
        public string DesignCollectionCode { get; set; } = string.Empty;
        public string DesignCollectionNotes { get; set; } = string.Empty;
        /// <summary>
        /// Required yet nullable, so an object initializer must assign it, even if only to null.
        /// </summary>
        required public string? DesignCollectionHash { get; set; }
        /// <summary>
        /// Both timestamps default to the moment the object is constructed, not when it is saved.
        /// </summary>
        public DateTime AddedUTC { get; set; } = DateTime.UtcNow;
        public DateTime UpdatedUTC { get; set; } = DateTime.UtcNow;
        public List<DeviceDALV2> Devices { get; set; } = [];
        public List<DeviceScreenShotDALV2> DesignCollectionScreenShots { get; set; } = [];
        /// <summary>
        /// Defaults to 0 by 0 until a real resolution is assigned.
        /// </summary>
        public ResolutionValueTuple DesignCollectionResolution { get; set; } = new ResolutionValueTuple()
        {
            Height = 0,
            Width = 0
        };

        public List<DesignDevicePublicationLogDALV2> DesignDevicePublicationLogs { get; set; } = [];

        public bool DesignCollectionReadonly { get; set; }
        public string? DesignCollectionBasedOnCollectionUUID { get; set; }
    }

    public record DesignDevicePublicationLogDALV2
    {
        required public string DesignDevicePublicationLogUUID { get; set; }

        public DateTime AddedUTC { get; set; } = DateTime.UtcNow;

        /// <summary>
        /// Defaults to construction time, so a new entry's ReplacedUTC equals its AddedUTC unless
        /// set.
        /// </summary>
        public DateTime ReplacedUTC { get; set; } = DateTime.UtcNow;

        /// <summary>
        /// Neither required nor initialized, so it stays null until assigned despite its
        /// non-nullable type.
        /// </summary>
        public string ReplacedWithDesignCollectionUUID { get; set; }

        public DesignCollectionDALV2? ReplacedWithDesignCollection { get; set; }

        required public string DesignCollectionUUID { get; set; }

        public DesignCollectionDALV2? DesignCollection { get; set; }


        required public string DeviceUUID { get; set; }

        public DeviceDALV2? Device { get; set; }
    }
}
