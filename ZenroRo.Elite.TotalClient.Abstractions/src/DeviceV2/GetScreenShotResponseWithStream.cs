using ZenroRo.Elite.TotalClient.Abstractions.RemoteServicesV2;

namespace ZenroRo.Elite.TotalClient.Abstractions.DeviceV2
{

    /// <summary>
    /// Represents the response of a screenshot request with stream.
    /// </summary>
    public class GetScreenShotResponseWithStream
    {
        /// <summary>
        /// ScreenShot holds the response metadata, while the image data is carried separately in
        /// Stream.
        /// </summary>
        public AquireScreenShotResponseDTO ScreenShot { get; init; }
        /// <summary>
        /// ContentType describes the format of the bytes in Stream.
        /// </summary>
        public Stream Stream { get; init; }
        public string ContentType { get; init; }
    }
}
