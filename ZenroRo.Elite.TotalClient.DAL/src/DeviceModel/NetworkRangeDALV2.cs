using ZenroRo.Core.Tools.Collections;

namespace ZenroRo.Elite.TotalClient.DAL.DeviceModel
{
    /// <summary>
    /// The object used to store a range for auto scanning
    /// </summary>
    public record NetworkRangeDALV2 : IDatabaseRecordEF
    {
        /// <summary>
        /// Text fields default to empty rather than null, so a new range never holds null text.
        /// </summary>
        public string NetworkRangeName { get; set; } = string.Empty;
        public string NetworkRangeNotes { get; set; } = string.Empty;

        /// <summary>
        /// Defaults to empty; nothing here fills it in.
        /// </summary>
        public string NetworkRangeCode { get; set; } = string.Empty;

        /// <summary>
        /// A new range stays out of automatic scanning until this is set to true.
        /// </summary>
        public bool IncludedInAutoScanning { get; set; } = false;

        /// <summary>
        /// the unqie UUID for the network range
        /// </summary>
        public string NetworkRangeUUID { get; set; } = Guid.NewGuid().ToString();

        /// <summary>
        /// only true when the object record for the database is for the Local Dedicated Range. All other ranges are false.
        /// </summary>
        public bool AutoSenseLocalNetork { get;set; } = false;

        /// <summary>
        /// Start IP for the Range
        /// </summary>
        public string? IPAddressStartScan { get; set; } = string.Empty;

        /// <summary>
        /// End IP for the Range
        /// </summary>
        public string? IPAddressEndScan { get; set; } = string.Empty;

        /// <summary>
        /// Flag indicates wether to search the default known ports
        /// which are typically settings that uniquly identify the supported devices
        /// </summary>
        public bool UseDefaultPorts { get; set; } = false;

        /// <summary>
        /// the list of ports to be scanned if UseDefaultScanPorts is false
        /// </summary>
        public List<ushort> ScanPorts { get; set; } = new List<ushort>();

        /// <summary>
        /// Info field indicating when the range was created
        /// </summary>
        public DateTime AddedUTC { get; set; } = DateTime.UtcNow;

        /// <summary>
        /// Info field indicating if the range was last updated
        /// </summary>
        public DateTime UpdatedUTC { get; set; } = DateTime.UtcNow;
    }
}
