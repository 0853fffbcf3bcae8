using ZenroRo.Core.Tools.Collections;

namespace ZenroRo.Elite.TotalClient.DAL.DeviceModel
{
    /// <summary>
    /// The object used to save a the details around a single point
    /// of connection in a scan job. 
    /// </summary>
    public record ScanJobItemDALV2
    {
        /// <summary>
        /// Each new item gets its own GUID string when it is constructed.
        /// </summary>
        public string ScanJobItemUUID { get; set; } = Guid.NewGuid().ToString();

        
        public string IPAddressOrHostName { get; set; } = string.Empty;

        public ValueList<ushort> Ports { get; set; } = new ValueList<ushort>();

        public DateTime StartedUTC { get; set; } = DateTime.UtcNow;

        /// <summary>
        /// Null until the first step completes. It is set before FinishedUTC for the same item.
        /// </summary>
        public DateTime? Step1FinishedUTC { get; set; } = null;

        /// <summary>
        /// Null while the item is still being processed.
        /// </summary>
        public DateTime? FinishedUTC { get; set; } = null;

        public ValueList<ushort> SSHPorts { get; set; } = new ValueList<ushort>();

        /// <summary>
        /// New, existing and missing device lists hold device UUID strings, and all start empty.
        /// </summary>
        public ValueList<string> NewDeviceUUIDs { get; set; } = new ValueList<string>();

        public ValueList<string> ExistingDeviceUUIDs { get; set; } = new ValueList<string>();

        /// <summary>
        /// we found them with per-sequence but they didn't respond with the second stage
        /// </summary>
        public ValueList<string> MissingDeviceUUIDs { get; set; } = new ValueList<string>();

        /// <summary>
        /// the string uuid of the ScanJob relating to this record
        /// </summary>
        public string ScanJobUUID { get; set; } = string.Empty;

        /// <summary>
        /// Starts at 0 for a new item.
        /// </summary>
        public int RetryCount { get; set; } = 0;
        
    }
}
