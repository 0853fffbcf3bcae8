using ZenroRo.Core.Tools.Collections;
using ZenroRo.Elite.TotalClient.Abstractions.CommonV2;
using System;

namespace ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2
{
    /// <summary>
    /// Trimmed down data for a design collection.
    /// </summary>
    public record DesignCollectionDTOV2
    {
        /// <summary>
        /// The UUID assigned to the design collection by the server after successfull operation.
        /// This is the final UUID after all operations are complete.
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
        /// Notes that the user can use freely.
        /// </summary>
        public string DesignCollectionNotes { get; init; }

        /// <summary>
        /// The hash of the collection. The hash is calculated by the ...Client and not the engine (server). 
        /// This value can be used to verify the integrity of the collection. Here you can e.g. pass an string with a formate of
        /// devices as [uuid,uuid,uuid,uuidN]:screenshots as [uuid,uuid,uuid,uuidN]. There will be problems with wide string encodings
        /// used in js WS clients for these guid dpublic encoding will not currently be in focus.
        /// </summary>
        public string DesignCollectionHash { get; init; }

        /// <summary>
        /// The date when the design collection was added.
        /// </summary>
        public DateTime AddedUTC { get; init; }

        /// <summary>
        /// The date any property was last updated.
        /// </summary>
        public DateTime UpdatedUTC { get; init; }


        /// <summary>
        /// The UUID's of the devices that are members of the collection.
        /// </summary>
        public ValueList<string> DeviceUUIDs { get; init; }=new ValueList<string>();

        /// <summary>
        /// Tje UUID's of the device screenshots that are members of the collection.
        /// </summary>
        public ValueList<string> DeviceScreenShotUUIDs{ get; init; } = new ValueList<string>();

        /// <summary>
        /// The resolution of the design collection components. The size of the devices.
        /// </summary>
        public ResolutionDTOV2 DesignCollectionResolution { get; init; }

        /// <summary>
        /// If the collection is mark not editable (user won't be able to publish new screenshots/devicesto the collection).
        /// </summary>
        public bool DesignCollectionReadonly { get; init; }

        /// <summary>
        /// The UUID of the collection it s based on if AutoLink is used.
        /// </summary>
        public string DesignCollectionBasedOnCollectionUUID { get; init; }
    }
}
