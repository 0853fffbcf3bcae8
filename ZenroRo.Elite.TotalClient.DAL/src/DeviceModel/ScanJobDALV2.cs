namespace ZenroRo.Elite.TotalClient.DAL.DeviceModel
{
    /// <summary>
    /// The object used to save a scan job and it's results
    /// </summary>
    public record ScanJobDALV2
    {
        /// <summary>
        ///  the unqie UUID for the ScanJob
        /// </summary>
        public string ScanJobUUID { get; set; } = Guid.NewGuid().ToString();

        public string? Name { get; set; } = string.Empty;

        public string? Notes { get; set; } = string.Empty;

        public DateTime CreatedUTC { get; set; } = DateTime.UtcNow;

        /// <summary>
        /// Null until the job finishes, so a null value marks a job that has not finished.
        /// </summary>
        public DateTime? FinishedUTC { get; set; } = null;

        /// <summary>
        /// Starts as an empty list so items can be added without a null check.
        /// </summary>
        public List<ScanJobItemDALV2> ScanReportItems { get; set; } = new List<ScanJobItemDALV2>();

        public string InternalNotes { get; set; } = string.Empty;
    }
}
