using System;

namespace ZenroRo.NetworkDiscovery.Abstractions
{
    /// <summary>
    /// EventArguments for published discoveries
    /// </summary>
    public record DiscoveryPublishedEventArgDTO
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="tlvWrapper">Content of packets discovered</param> 
        public DiscoveryPublishedEventArgDTO(DiscoveryDTO tlvWrapper)
        {
            // The DTO reference is stored as given, so its TLV arrays are shared with the caller.
            this.tlvWrapper = tlvWrapper;
            // This stamp is when the event was built locally and is set separately from
            // tlvWrapper.When, which holds the capture time. The two can differ when the discovery
            // came through a remote publish.
            When = DateTime.UtcNow;
        }

        /// <summary>
        /// Content of packets discovered
        /// </summary>
        /// <remarks>Composition of key parameters along with the raw bytes, <see cref="DiscoveryDTO"/></remarks> 
        public DiscoveryDTO tlvWrapper { get; init; }
        /// <summary>
        /// Time (UTC) packet published on local NetworkDiscovery
        /// </summary>
        /// <remarks>Since PublishDiscoveredAsync can be called remotely this indicates when
        /// it was published locally</remarks> 
        public DateTime When { get; init; }

        /// <summary>
        /// Only tlvWrapper is deconstructed and When is left out, so positional patterns and
        /// tuple-style assignments get the DTO alone.
        /// </summary>
        public void Deconstruct(out DiscoveryDTO tlvWrapper)
        {
            // Returns the same instance the record holds and makes no copy of it.
            tlvWrapper = this.tlvWrapper;
        }
    }
}
