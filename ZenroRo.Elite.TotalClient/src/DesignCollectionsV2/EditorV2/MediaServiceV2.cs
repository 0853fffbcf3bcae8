/*
 * Reshapes uploaded media to a target rectangle for the design editor and returns the new stream
 * together with a revised file name. Each resize method sorts the content type into video, image
 * or unknown. Video types and image/gif are converted by VideoProcessor to WMV, other image types
 * go through the drawing service as TGA, and unknown types pass through unchanged. The resize
 * methods differ only in which drawing call or zoom mode they use. The remaining members re-encode
 * a stream by its file extension, make video thumbnails, read extensions and resolve a media UUID
 * to its path.
 */
using ZenroRo.Core.Tools;
using Constants = ZenroRo.Core.Tools.Constants;
using ZenroRo.Drawing.Abstractions;
using static ZenroRo.Drawing.Abstractions.EliteExtensions;
using ZenroRo.Elite.TotalClient.Abstractions.CommonV2;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;
using ZenroRo.Video.Common;
using ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ZenroRo.Elite.TotalClient.DesignCollectionsV2.EditorV2
{


    internal class MediaServiceV2 : IMediaServiceV2, IDisposable
    {
        /// <summary>
        /// Set by the first Dispose call, so any later call does nothing.
        /// </summary>
        private bool disposedValue;
        private readonly ILogger<MediaServiceV2> logger;
        private readonly IDrawingServiceV2 drawingService;
        private readonly IImageFormatter imageFormatter;

        public MediaServiceV2(ILogger<MediaServiceV2> logger, IDrawingServiceV2 drawingService, IImageFormatter imageFormatter)
        {
            this.logger = logger;
            this.drawingService = drawingService;
            this.imageFormatter = imageFormatter;
        }

        /// <summary>
        /// Strips surrounding quotes before taking the extension, so "\"a/b.png\"" yields png. Any
        /// exception is logged and answered with "bin".
        /// </summary>
        public string GetMediaExtension(string elitepath)
        {
            try
            {
                var path = DesignCollectionEditorHelpers.RemoveSurroundingQuotes(elitepath);
                var fileExtension = Path.GetExtension(path);
                return fileExtension.TrimStart('.');
            }
            catch (Exception e)
            {
                logger.LogWarning(e, $"Failed to get extension for {elitepath}");
                return "bin";
            }
        }

        DisplayElementTypes ContentTypeToDisplayType(string contentType)
        {
            // The gif check comes before the image list, so image/gif is treated as video and
            // converted to WMV even if the image list also contains it.
            return Constants.WebContent.Video.Contains(contentType) || contentType == "image/gif" ? DisplayElementTypes.Video : Constants.WebContent.Image.Contains(contentType) ? DisplayElementTypes.Image : DisplayElementTypes.Unknown;
        }
        string GetTargetEXTFromContentType(string contentType)
        {
            // Anything that is not video or gif, including unknown types, gets .TGA, so an unknown
            // type keeps its stream but is renamed with .TGA.
            return Constants.WebContent.Video.Contains(contentType) || contentType == "image/gif" ? ".WMV" : ".TGA";
        }
        /// <summary>
        /// Crops or pads the image to the exact size without scaling it, while video is converted
        /// with FillScreen zooming.
        /// </summary>
        public async Task<(Stream stream, string pathrevised)> PreserveSizeMediaAsync(Stream ms, string path, string contenttype, RectDTO size, Func<UploadProgressEventArgs, Task> updateprogressasync, CancellationToken ct)
        {
            Stream result = new MemoryStream();
            var mediaType = ContentTypeToDisplayType(contenttype);
            string ext = GetTargetEXTFromContentType(contenttype);
            switch (mediaType)
            {
                case DisplayElementTypes.Image:
                    // In this branch ext is always ".TGA", so the parse ignores case and turns
                    // "TGA" into the matching ImageExtensions value.
                    ImageExtensions imageExtension = Enum.Parse<ImageExtensions>(ext.TrimStart('.'), true);
                    result = drawingService.CropOrPadImageStream(ms, size.Width, size.Height, canvasimagetype: imageExtension);
                    break;
                case DisplayElementTypes.Video:
                    VideoProcessor VideoProcessor = await VideoProcessor.CreateFromStreamAsync(ms, ext, ct);
                    result = await VideoProcessor.ConvertToAsync(size.Width, size.Height, VideoProcessor.OutputVideoFormats.WMV, VideoProcessor.Zooming.FillScreen, eventHandler: async a =>
                    {
                        // The progress callback is started but not awaited, and its task is
                        // discarded, so conversion never waits on progress reporting and does not
                        // see any exception the callback raises.
                        _ = updateprogressasync.Invoke(new UploadProgressEventArgs(a.CurrentPosition, a.TotalLength, a.ProcessId)); return;
                    }, ct);
                    break;
                default:
                    // Unknown types return the caller's own stream object, so the caller may get
                    // back the same stream it passed in.
                    result = ms;
                    break;
            }
            // Leading tildes are trimmed from the base name before a single one is prepended, so
            // names do not collect tildes over repeated uploads; for example, a PNG with base name
            // "~~logo" becomes "~logo.TGA". A null base name gives "~" plus the extension.
            string pathrevised = "~" + ZenroRo.Core.Tools.Platforms.PlatformSanitizer.GetFileNameWithoutExtension(path)?.TrimStart('~') + ext;
            return (result, pathrevised);

        }
        /// <summary>
        /// Same flow as PreserveSizeMediaAsync, except that images are cropped or padded around the
        /// centre; video still uses FillScreen.
        /// </summary>
        public async Task<(Stream stream, string pathrevised)> PreserveSizeCenterMediaAsync(Stream ms, string path, string contenttype, RectDTO size, Func<UploadProgressEventArgs, Task> updateprogressasync, CancellationToken ct)
        {
            Stream result = new MemoryStream();
            var mediaType = ContentTypeToDisplayType(contenttype);
            string ext = GetTargetEXTFromContentType(contenttype);
            switch (mediaType)
            {
                case DisplayElementTypes.Image:
                    ImageExtensions imageExtension = Enum.Parse<ImageExtensions>(ext.TrimStart('.'), true);
                    result = drawingService.CropOrPadCenteringImageStream(ms, size.Width, size.Height, canvasimagetype: imageExtension);
                    break;
                case DisplayElementTypes.Video:
                    VideoProcessor VideoProcessor = await VideoProcessor.CreateFromStreamAsync(ms, ext, ct);
                    result = await VideoProcessor.ConvertToAsync(size.Width, size.Height, VideoProcessor.OutputVideoFormats.WMV, VideoProcessor.Zooming.FillScreen, eventHandler: async a =>
                    {
                        _ = updateprogressasync.Invoke(new UploadProgressEventArgs(a.CurrentPosition, a.TotalLength, a.ProcessId)); return;
                    }, ct);
                    break;
                default:
                    result = ms;
                    break;
            }
            string pathrevised = "~" + ZenroRo.Core.Tools.Platforms.PlatformSanitizer.GetFileNameWithoutExtension(path)?.TrimStart('~') + ext;
            return (result, pathrevised);
        }

        /// <summary>
        /// Images are filled to cover the whole canvas through FillCanvasImageStream2, and video
        /// uses FillScreen zooming.
        /// </summary>
        public async Task<(Stream stream, string pathrevised)> ScaleToFullMediaAsync(Stream ms, string path, string contenttype, RectDTO size, Func<UploadProgressEventArgs, Task> updateprogressasync, CancellationToken ct)
        {
            Stream result = new MemoryStream();
            var mediaType = ContentTypeToDisplayType(contenttype);
            string ext = GetTargetEXTFromContentType(contenttype);
            switch (mediaType)
            {
                case DisplayElementTypes.Image:
                    ImageExtensions imageExtension = Enum.Parse<ImageExtensions>(ext.TrimStart('.'), true);
                    result = drawingService.FillCanvasImageStream2(ms, size.Width, size.Height, canvasimagetype: imageExtension);
                    break;
                case DisplayElementTypes.Video:
                    VideoProcessor VideoProcessor = await VideoProcessor.CreateFromStreamAsync(ms, ext, ct);
                    result = await VideoProcessor.ConvertToAsync(size.Width, size.Height, VideoProcessor.OutputVideoFormats.WMV, VideoProcessor.Zooming.FillScreen, eventHandler: async a =>
                    {
                        _ = updateprogressasync.Invoke(new UploadProgressEventArgs(a.CurrentPosition, a.TotalLength, a.ProcessId)); return;
                    }, ct);
                    break;
                default:
                    result = ms;
                    break;
            }
            string pathrevised = "~" + ZenroRo.Core.Tools.Platforms.PlatformSanitizer.GetFileNameWithoutExtension(path)?.TrimStart('~') + ext;
            return (result, pathrevised);
        }

        /// <summary>
        /// Images are scaled to the exact width and height, and video uses Stretch zooming, so the
        /// aspect ratio may change in both cases.
        /// </summary>
        public async Task<(Stream stream, string pathrevised)> StretchToFitMediaAsync(Stream ms, string path, string contenttype, RectDTO size, Func<UploadProgressEventArgs, Task> updateprogressasync, CancellationToken ct)
        {
            Stream outStream = new MemoryStream();
            var mediaType = ContentTypeToDisplayType(contenttype);
            string ext = GetTargetEXTFromContentType(contenttype);
            switch (mediaType)
            {
                case DisplayElementTypes.Image:
                    ImageExtensions imageExtension = Enum.Parse<ImageExtensions>(ext.TrimStart('.'), true);
                    outStream = drawingService.ScaleImageStream(ms, size.Width, size.Height, canvasimagetype: imageExtension);
                    break;
                case DisplayElementTypes.Video:
                    var vp = await VideoProcessor.CreateFromStreamAsync(ms, ext, ct);
                    outStream = await vp.ConvertToAsync(size.Width, size.Height, VideoProcessor.OutputVideoFormats.WMV, VideoProcessor.Zooming.Stretch, eventHandler: async a =>
                    {
                        _ = updateprogressasync.Invoke(new UploadProgressEventArgs(a.CurrentPosition, a.TotalLength, a.ProcessId)); return;
                    }, ct);
                    break;
                default:
                    outStream = ms;
                    break;
            }
            string pathrevised = "~" + ZenroRo.Core.Tools.Platforms.PlatformSanitizer.GetFileNameWithoutExtension(path)?.TrimStart('~') + ext;
            return (outStream, pathrevised);

        }

        /// <summary>
        /// Images are scaled to fit inside the rectangle and padded, and video uses FitToScreen
        /// zooming, so the whole frame stays visible.
        /// </summary>
        public async Task<(Stream stream, string pathrevised)> ScaleToFitMediaAsync(Stream ms, string path, string contenttype, RectDTO size, Func<UploadProgressEventArgs, Task> updateprogressasync, CancellationToken ct)
        {
            Stream result = new MemoryStream();
            var mediaType = ContentTypeToDisplayType(contenttype);
            string ext = GetTargetEXTFromContentType(contenttype);
            switch (mediaType)
            {
                case DisplayElementTypes.Image:
                    result = drawingService.ScaleAndPadImageStreamBestFit(ms, size.Width, size.Height, canvasimagetype: Enum.Parse<ImageExtensions>(ext.TrimStart('.'), true));
                    break;
                case DisplayElementTypes.Video:
                    VideoProcessor VideoProcessor = await VideoProcessor.CreateFromStreamAsync(ms, ext, ct);
                    result = await VideoProcessor.ConvertToAsync(size.Width, size.Height, VideoProcessor.OutputVideoFormats.WMV, VideoProcessor.Zooming.FitToScreen, eventHandler: async x =>
                    {
                        _ = updateprogressasync.Invoke(new UploadProgressEventArgs(x.CurrentPosition, x.TotalLength, x.ProcessId)); return;
                    }, ct);
                    break;
                default:
                    result = ms;
                    break;
            }
            string pathrevised = "~" + ZenroRo.Core.Tools.Platforms.PlatformSanitizer.GetFileNameWithoutExtension(path)?.TrimStart('~') + ext;
            return (result, pathrevised);
        }



        /// <summary>
        /// With four arguments this call resolves to the private overload. The method blocks on its
        /// result and returns it with elitepath unchanged, even when the content was converted to
        /// WMV.
        /// </summary>
        [Obsolete]
        public Task<(Stream stream, string pathrevised)> CleanMediaStream(string elitepath, Stream stream, CancellationToken ct, RectDTO size, Func<ConversionProgressDTO, Task> progressfunction)
        {
            var result = CleanMediaStream(elitepath, stream, ct, size);
            return Task.FromResult((result.Result, elitepath));
        }

        /// <summary>
        /// Picks an encoder by lowercased extension and always writes the result into a fresh
        /// MemoryStream, including the default case, where the input is copied as it is.
        /// </summary>
        private async Task<Stream> CleanMediaStream(string elitepath, Stream stream, CancellationToken ct, RectDTO? size = null)
        {
            var NewStream = new MemoryStream();
            var ext = Path.GetExtension(elitepath);
            switch (ext.ToLower())
            {
                case ".jpg":
                    var jpgStream = imageFormatter.ToJpgStream(stream);
                    jpgStream.CopyTo(NewStream);
                    break;
                case ".tga":
                    var tgaStream = imageFormatter.ToTGAStream(stream);
                    tgaStream.CopyTo(NewStream);
                    break;
                case ".bmp":
                    var bmpStream = imageFormatter.ToBmpStream(stream);
                    bmpStream.CopyTo(NewStream);
                    break;
                case ".mp4":
                case ".avi":
                case ".wmv":
                case ".mov":
                case ".gif":
                    var vp = await VideoProcessor.CreateFromStreamAsync(stream, ext, ct);
                    // When no size is given, 0 by 0 is passed to the converter, and progress
                    // events are ignored.
                    var gifStream = await vp.ConvertToAsync(size?.Width ?? 0, size?.Height ?? 0, VideoProcessor.OutputVideoFormats.WMV, VideoProcessor.Zooming.FitToScreen, eventHandler: async x =>
                    {
                        return;
                    }, ct);
                    gifStream.CopyTo(NewStream);
                    break;
                case ".png":
                    var pngStream = imageFormatter.ToPngStream(stream);
                    pngStream.CopyTo(NewStream);
                    break;
                default:
                    stream.CopyTo(NewStream);
                    break;
            }
            // Rewinds the copy so that the caller reads from the start.
            NewStream.Position = 0;
            return NewStream;
        }


        /// <summary>
        /// Takes one PNG frame from the video, fitted to the rectangle with FitToScreen; progress
        /// events are ignored.
        /// </summary>
        public async Task<Stream> GetVideoThumbnail(Stream videostream, string ext, RectDTO rect, CancellationToken cancellationToken)
        {
            VideoProcessor VideoProcessor = await VideoProcessor.CreateFromStreamAsync(videostream, ext, cancellationToken);
            var outputstream = await VideoProcessor.GetThumbNailAsync(rect.Width, rect.Height, VideoProcessor.OutputImageFormats.PNG, VideoProcessor.Zooming.FitToScreen,
                eventHandler: x =>
                {
                    return Task.CompletedTask;
                }, cancellationToken);
            return outputstream;
        }

        public string GetPathFromMediaUUID(string mediaUUID)
        {
            // The path comes from the decoded UUID, so nothing on disk is checked.
            var decodedMedia = Encoders.DecodedMediaUUID(mediaUUID);
            return decodedMedia.ElitePath;
        }

        /// <summary>
        /// Returns the text after the last dot: "a.tar.gz" gives gz and ".bashrc" gives bashrc,
        /// while "name" or "name." throws ArgumentException.
        /// </summary>
        public string GetFileExtension(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentException("File name cannot be null or empty.");
            }

            // Find the last index of the period character
            int lastPeriodIndex = fileName.LastIndexOf('.');

            // Make sure the period character is not the first or last character of the string
            if (lastPeriodIndex != -1 && lastPeriodIndex != fileName.Length - 1)
            {
                // Return the substring after the last period character
                return fileName.Substring(lastPeriodIndex + 1);
            }
            else
            {
                throw new ArgumentException("Invalid file name format.");
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                }

                disposedValue = true;
            }
        }


        /// <summary>
        /// Runs the shared Dispose(bool) with disposing set to true and then skips finalization for
        /// this object.
        /// </summary>
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
