using ZenroRo.Elite.TotalClient.Abstractions.CommonV2;
using System;

namespace ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2
{
    /// <summary>
    /// A event with some data about the published devices that have been added or removed from a design collection.
    /// </summary>
    public record DesignCollectionPublishedDevicesChangedEventArgDTO
    {
        /// <summary>
        /// Constructor for the design collection changed event argument.
        /// </summary>
        /// <param name="DesignCollectionUUID">The UUID of the design collection that the device was added or removed from.</param>
        /// <param name="DeviceUUID">The UUID of the device that was removed or added</param>
        /// <param name="Operations">The operations that were peformed on the design collection.</param>
        public DesignCollectionPublishedDevicesChangedEventArgDTO(string DesignCollectionUUID, string DeviceUUID, CrudOperations Operations)
        {
            // The constructor stores the arguments as given, with no null or empty checks, so an
            // empty UUID passes through unchanged.
            this.DesignCollectionUUID = DesignCollectionUUID;
            this.DeviceUUID = DeviceUUID;
            this.Operations = Operations;
            // When is set from the clock in the constructor, so two events built from the same
            // values still differ by time.
            this.When= DateTime.UtcNow;
        }

        /// <summary>
        /// The UUID of the design collection that the device was added or removed from.
        /// </summary>
        public string DesignCollectionUUID { get; init; }

        /// <summary>
        /// The UUID of the device that was removed or added.
        /// </summary>
        public string DeviceUUID { get; init; }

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
        /// <param name="DesignCollectionUUID">The UUID of the design collection that the device was added or removed from.</param>
        /// <param name="DeviceUUID">The UUID of the device that was removed or added</param>
        /// <param name="Operations">The operations that were peformed on the design collection.</param>
        public void Deconstruct(out string DesignCollectionUUID, out string DeviceUUID, out CrudOperations Operations)
        {
            // Deconstruction mirrors the constructor order of collection, device, then operations;
            // When is not returned and must be read directly.
            DesignCollectionUUID = this.DesignCollectionUUID;
            DeviceUUID = this.DeviceUUID;
            Operations = this.Operations;
        }
    }
}
