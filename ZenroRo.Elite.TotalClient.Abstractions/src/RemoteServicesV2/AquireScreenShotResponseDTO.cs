/*
 * Holds the result of a screenshot request as an immutable record: screenshot and device
 * identifiers, content type, hash, byte length, optional design collection, resolution and ETag.
 * Each property is init-only over a readonly field, so values are set once in an object
 * initialiser, and a with-expression copies the record and then overrides the chosen values.
 */
using ZenroRo.Elite.TotalClient.Abstractions.CommonV2;
using System;
namespace ZenroRo.Elite.TotalClient.Abstractions.RemoteServicesV2
{
    public record AquireScreenShotResponseDTO
    {
        /// <summary>
        /// The two identifiers start as the empty-GUID text, so they are never null when a sender
        /// leaves them out.
        /// </summary>
        private readonly string _deviceScreenShotUUID = Guid.Empty.ToString();
        public string DeviceScreenShotUUID
        {
            get => _deviceScreenShotUUID;
            init => _deviceScreenShotUUID = value;
        }
        private readonly string _deviceUUID = Guid.Empty.ToString();
        public string DeviceUUID
        {
            get => _deviceUUID;
            init => _deviceUUID = value;
        }
        private readonly string? _contentType;
        public string? ContentType
        {
            get => _contentType;
            init => _contentType = value;
        }
        /// <summary>
        /// Hash defaults to an empty string and Length to 0. ContentType, DesignCollectionUUID,
        /// Resolution and ETag stay null when not given.
        /// </summary>
        private readonly string _hash = string.Empty;
        public string Hash
        {
            get => _hash;
            init => _hash = value;
        }
        private readonly long _length;
        public long Length
        {
            get => _length;
            init => _length = value;
        }
        private readonly string? _designCollectionUUID;
        public string? DesignCollectionUUID
        {
            get => _designCollectionUUID;
            init => _designCollectionUUID = value;
        }
        private readonly ResolutionDTOV2? _resolution;
        public ResolutionDTOV2? Resolution
        {
            get => _resolution;
            init => _resolution = value;
        }
        private readonly string? _eTag;
        public string? ETag
        {
            get => _eTag;
            init => _eTag = value;
        }
    }
}
