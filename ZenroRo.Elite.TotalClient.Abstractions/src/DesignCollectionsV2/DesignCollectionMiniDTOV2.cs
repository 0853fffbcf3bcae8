namespace ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2
{
    /// <summary>
    /// Minimal data needed about a design collection to identify it and display it in a list on the design collection who service.
    /// Very cheap data, can be captured quick, even with big datasources and will occupy a small amount of ram.
    /// </summary>
    public record DesignCollectionMiniDTOV2
    {
        /// <summary>
        /// The UUID of the design collection.
        /// </summary>
        public string DesignCollectionUUID { get; init; }

        /// <summary>
        /// The name of the design collection.
        /// </summary>
        public string DesignCollectionName { get; init; }

        /// <summary>
        /// The code of the design collection. The code is used to identify the collection (human readble version).
        /// </summary>
        public string DesignCollectionCode { get; init; }

        /// <summary>
        /// Creates a default version of the design collection.
        /// </summary>
        public static DesignCollectionMiniDTOV2 Default => new()
        {
            DesignCollectionCode=string.Empty,
            DesignCollectionName=string.Empty,
            DesignCollectionUUID=string.Empty
        };
    }
}
