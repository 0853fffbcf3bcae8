using ZenroRo.Elite.TotalClient.Abstractions.CommonV2;
using System;

namespace ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2
{
    /// <summary>
    /// A event with some data about the changes that have been made to a design collection.
    /// </summary>
    public record DesignCollectionChangedEventArgDTO
    {
        /// <summary>
        /// Constructor for the design collection changed event argument.
        /// </summary>
        /// <param name="DesignCollectionUUID">The UUID of the design collection that was changed.</param>
        /// <param name="Operations">The operations that were peformed on the design collection.</param>
        public DesignCollectionChangedEventArgDTO(string DesignCollectionUUID, CrudOperations Operations)
        {
            // Properties are init-only, so a with-expression or initializer can overwrite any of
            // these, including When.
            this.DesignCollectionUUID = DesignCollectionUUID;
            this.Operations = Operations;
            // When is stamped at construction, not at the moment of change, so it reflects when
            // the argument object was built.
            this.When= DateTime.UtcNow;
        }

        /// <summary>
        /// The UUID of the design collection that was changed.
        /// </summary>
        public string DesignCollectionUUID { get; init; }

        /// <summary>
        /// The operations that were peformed on the design collection.
        /// Tpically NOT endities (design collections) of the event. 
        /// Since we have logic on the client side that enables the client 
        /// to query the server for the entity referenced by the order.
        /// </summary>
        public CrudOperations Operations { get; init; }

        /// <summary>
        /// The date and time when the design collection was changed.
        /// </summary>
        public DateTime When { get; init; }

        /// <summary>
        /// Deconstructs the event argument into the values passed to the constructor.
        /// </summary>
        /// <param name="DesignCollectionUUID">The UUID of the design collection that was changed.</param>
        /// <param name="Operations">The operations that were peformed on the design collection.</param>
        public void Deconstruct(out string DesignCollectionUUID, out CrudOperations Operations)
        {
            // Only the two constructor values are deconstructed; When is left out, so positional
            // matching ignores the timestamp.
            DesignCollectionUUID = this.DesignCollectionUUID;
            Operations = this.Operations;
        }
    }
}
