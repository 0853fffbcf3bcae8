using ZenroRo.Elite.TotalClient.Abstractions.CommonV2;
using System;

namespace ZenroRo.Elite.TotalClient.Abstractions.DeviceV2
{
    /// <summary>
    /// The response received after the screenshot of the device has been successfully pushed to the server.
    /// </summary>
    public record PushDeviceScreenShotResponseDTOV2
    {   
        /// <summary>
        /// The UUID assigned to the screenshot (screenshot info) by the server after successfull operation.
        /// This is the final UUID after all operations are complete.
        /// Can be used to query the server for the screenshot. e.g. in streaming scenario.
        /// The DeviceUUID won't in a streaming scenario be known to the client. Since streams are publich and not device bound.
        /// </summary>
        public string DeviceScreenShotUUID { get; init; } = Guid.Empty.ToString();

        /// <summary>
        /// The UUID of the device to which the screenshot belongs.
        /// When uploading the screenshot, the client can specify the UUID of the device.
        /// After successfull oepration the server will return the UUID of the device. Maybe asigning a new UUID 
        /// to the device if the client did not specify a UUID.
        /// </summary>
        public string DeviceUUID { get; init; } = Guid.Empty.ToString();

        /// <summary>
        /// The content type , e.g. image/png, image/jpeg, image/bmp, image/gif, stc., of the binary version of screenshot e.g. .png data.
        /// </summary>
        public string ContentType { get; init; } = string.Empty;

        /// <summary>
        /// The hash value of the screenshot. The client can use this value to verify the integrity of the screenshot.
        /// The value is calculated using the SHA256 algorithm on the screenshot data in binary form
        /// (e.g. image data in .png) befor any server side processing has happened.
        /// As a side effect of the hash operation the server can check if the screenshot has already been uploaded,
        /// a swith the returned new value is the same as the old value the client can be sure that no data have
        /// been processed or transformed by the server. Aka the data wfre uploaded successfully.
        /// The message uuploaded must be encoded using UTF-8.
        /// </summary>
        public string Hash { get; init; } = string.Empty;

        /// <summary>
        /// The length of the screenshot data in bytes.
        /// This value can be used to verify the integrity of the screenshot data.
        /// </summary>
        public long Length { get; init; } = 0;

        /// <summary>
        /// The UUID of the design collection that the device is part/member of.
        /// information about/from the server. 
        /// When uploading the screenshot, the client can specify the UUID of the design collection.
        /// After successfull oepration the server will return the UUID of the design collection it published to. 
        /// When when assigning a new NULL DEVICE. the screenshot will be published to.
        /// </summary>
        public string? DesignCollectionUUID { get; init; }

        /// <summary>
        /// Information about the resolution of the screenshot.
        /// This value can be used to verify the integrity of the screenshot data.
        /// </summary>
        public ResolutionDTOV2? Resolution { get; init; }

        /// <summary>
        /// The ETag of the screenshot. Can be used to verify the integrity of the screenshot data.
        /// </summary>
        public string? ETag { get; init; }
    }
}
