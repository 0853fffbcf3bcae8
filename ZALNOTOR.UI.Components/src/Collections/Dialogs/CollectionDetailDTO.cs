namespace ZALNOTOR.UI.Components.Components.Collections.Dialogs
{
    /// <summary>
    /// Carries the name, notes and code entered in the library dialogs, plus the library UUID,
    /// which is empty for a copy not yet created.
    /// </summary>
    public record CollectionDetailDTO
    {
        /// <summary>
        /// Gets or Sets CollectionUUID
        /// </summary>
        public string CollectionUUID { get; set; }

        /// <summary>
        /// Gets or Sets Name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or Sets Notes
        /// </summary>
        public string Notes { get; set; }

        /// <summary>
        /// Gets or Sets Code
        /// </summary>
        public string Code { get; set; }

        public CollectionDetailDTO(string collectionUUID, string name, string notes, string code)
        {
            CollectionUUID = collectionUUID;
            Name = name;
            Notes = notes;
            Code = code;
        }
        /// <summary>
        /// Starts every field as an empty string rather than null, so dialog inputs can bind to it
        /// before any library is loaded.
        /// </summary>
        public CollectionDetailDTO():this(string.Empty,string.Empty,string.Empty,string.Empty)
        {

        }
    }
}
