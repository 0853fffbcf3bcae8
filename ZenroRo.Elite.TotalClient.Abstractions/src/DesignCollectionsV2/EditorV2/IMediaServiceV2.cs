/*
 * Declares media helpers: mapping a media UUID to a path, reading a path's extension, making a
 * video thumbnail, and fitting a media stream into a target RectDTO in several ways. Each fitting
 * call returns the output stream together with a revised path, which can differ from the path
 * passed in.
 */
using ZenroRo.Elite.TotalClient.Abstractions.CommonV2;
using ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;

namespace ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;

public interface IMediaServiceV2
{
    string GetPathFromMediaUUID(string mediaUUID);

    string GetMediaExtension(string elitepath);

    Task<Stream> GetVideoThumbnail(Stream videostream, string ext, RectDTO rect,  CancellationToken cancellationToken = default);
    /// <summary>
    /// The scale, stretch, preserve, preserve-centre and scale-to-full calls share one signature
    /// and report progress through an async callback that takes UploadProgressEventArgs.
    /// </summary>
    Task<(Stream stream, string pathrevised)> ScaleToFitMediaAsync(Stream ms, string path, string contenttype, RectDTO size, Func<UploadProgressEventArgs, Task> updateprogressasync, CancellationToken ct = default);
    Task<(Stream stream, string pathrevised)> StretchToFitMediaAsync(Stream ms, string path, string contenttype, RectDTO size, Func<UploadProgressEventArgs, Task> updateprogressasync, CancellationToken ct = default);
    Task<(Stream stream, string pathrevised)> PreserveSizeMediaAsync(Stream ms, string path, string contenttype, RectDTO size, Func<UploadProgressEventArgs, Task> updateprogressasync, CancellationToken ct = default);
    /// <summary>
    /// Unlike the other fitting calls, this one may return a null stream and path, reports through
    /// ConversionProgressDTO, and takes its token before the size.
    /// </summary>
    Task<(Stream? stream,string? pathrevised)> CleanMediaStream(string elitepath, Stream stream, CancellationToken ct, RectDTO size, Func<ConversionProgressDTO,Task> progressfunction);
    Task<(Stream stream, string pathrevised)> PreserveSizeCenterMediaAsync(Stream ms, string path, string contenttype, RectDTO size, Func<UploadProgressEventArgs, Task> updateprogressasync, CancellationToken ct = default);
    Task<(Stream stream, string pathrevised)> ScaleToFullMediaAsync(Stream ms, string path, string contenttype, RectDTO size, Func<UploadProgressEventArgs, Task> updateprogressasync, CancellationToken ct = default);
}
