/*
 * Serves one media item, named by an encoded media id, as a browser-ready stream that is built
 * fresh on each call. The id is decoded into a collection id, a path, an expected hash and a
 * target rectangle. The collection's hash and a file-read provider are then used to look up the
 * path's current hash. An empty-GUID or mismatched expected hash gets a generated PNG placeholder.
 * Otherwise the path's extension picks the output: video is transcoded to MP4 under a shared
 * semaphore, Flash gets a placeholder, WMF is rendered to PNG, and anything else is converted to
 * PNG.
 */
using ZenroRo.Drawing.Abstractions;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;
using ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;
using ZenroRo.ElitePI.DesignerV2.Abstractions.Storage;
using ZenroRo.Video.Common;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using System.Net.Http.Headers;
using System.Text.RegularExpressions;

namespace ZenroRo.Elite.TotalClient.DesignCollectionsV2.EditorV2
{
    internal partial class DesignCollectionEditorServiceV2 : IDesignCollectionEditorServiceV2
    {
        public async Task<GetMediaResponseWithStream> GetMediaNoCacheAsync(string MediaUUID, CancellationToken cancellationToken)
        {
            // Every later step reads the collection id, path, requested hash and rectangle from
            // these decoded keys.
            var keys = Encoders.DecodedMediaUUID(MediaUUID);

            var dto = await designCollectionServiceV2.GetDesignCollectionAsync(keys.DesignCollectionUUID, cancellationToken);
            // Throws before any file access when the loaded collection has no hash, so the key
            // built below always carries one.
            ArgumentNullException.ThrowIfNull(dto.DesignCollectionHash);

            var designKeyDTO = new DesignKeyDTO(dto.DesignCollectionUUID, dto.DesignCollectionHash);

            // Every branch below reads through this provider, and the provider is disposed as the
            // method returns.
            using (var provider = await designCollectionAdvancedServiceV2.GetFileReadProviderAsync(keys.DesignCollectionUUID, cancellationToken))
            {
                // The lookup runs before the empty-hash test, so even placeholder requests pay for
                // it.
                var lookupHash = await GetMediaHashCachedAsync(provider, keys.ElitePath, designKeyDTO, cancellationToken);
                var hash = lookupHash;
                // The requested hash equal to the empty-GUID text
                // ("00000000-0000-0000-0000-000000000000") yields a placeholder sized to the
                // requested rectangle instead of the file.
                if (keys.Hash == (Guid.Empty.ToString()))
                {
                    return new GetMediaResponseWithStream
                    {
                        Media = new MediaDTOV2
                        {
                            MediaType = DisplayElementTypes.Unknown,
                            MediaPath = keys.ElitePath,
                            MediaUUID = MediaUUID,
                        },
                        ContentType = "image/png",
                        Stream = await drawingServiceV2.GenerateTestImageAsync(keys.Rect.Width, keys.Rect.Height, new[] { "Empty Hash", keys.ElitePath })
                    };
                }
                // A null or blank requested hash skips this check and serves the current file. Any
                // other value must match with an ordinal, case-sensitive comparison, so "ABC…" and
                // "abc…" count as a mismatch.
                if (!string.IsNullOrWhiteSpace(keys.Hash) && hash != keys.Hash)
                {
                    logger.LogWarning($"{nameof(GetMediaNoCacheAsync)} '{keys.ElitePath}' Hash Mismatch {keys.Hash} != {hash}");

                    return new GetMediaResponseWithStream
                    {
                        Media = new MediaDTOV2
                        {
                            MediaType = DisplayElementTypes.Unknown,
                            MediaPath = keys.ElitePath,
                            MediaUUID = MediaUUID
                        },
                        ContentType = "image/png",
                        Stream = await drawingServiceV2.GenerateTestImageAsync(keys.Rect.Width, keys.Rect.Height, new[] { "Content No Longer Available", $"Hash:{keys.Hash}" })
                    };
                }

                // The Flash and video patterns are anchored at both ends, so the whole path must
                // start with '~'. The WMF pattern only needs a '~' somewhere before the extension
                // and also accepts one trailing non-word character, so "~a.wmf)" matches.
                var iSFlash = new Regex(@"^~.*\.(swf)$", RegexOptions.IgnoreCase);

                var isVideo = new Regex(@"^~.*\.(wmv|avi|mpg)$", RegexOptions.IgnoreCase);
                var isWMMF = new Regex(@"~.*\.(wmf)\W?$", RegexOptions.IgnoreCase);

                // The trailing quote is trimmed first, so a path like "~clip.avi\"" still counts
                // as video.
                if (isVideo.IsMatch(keys.ElitePath.TrimEnd('"')))
                {
                    // This id only tags this transcode's debug progress lines.
                    var transcode_id = transcode_counter++;

                    // If the wait is cancelled it throws before the try block, so Release is never
                    // called for a slot that was not taken.
                    await semaphoreSlimVideoTranscode.WaitAsync(cancellationToken);

                    try
                    {
                        var camMediaReadstream = await provider.GetReadOnlyStreamAsync(keys.ElitePath, cancellationToken);

                        // The extension keeps its leading dot, for example ".avi", and tells the
                        // processor the input format.
                        var ext = Path.GetExtension(keys.ElitePath);

                        var videoProcessor = await VideoProcessor.CreateFromStreamAsync(camMediaReadstream, ext, cancellationToken);

                        logger.LogInformation($"0% 🎥 Transcoding '{keys.ElitePath}' Starting");
                        // The video is stretched to exactly the requested width and height,
                        // ignoring the source aspect ratio.
                        var webFriendlyStream = await videoProcessor.ConvertToAsync(
                            width: keys.Rect.Width,
                            height: keys.Rect.Height,
                            outputFormat: VideoProcessor.OutputVideoFormats.MP4,
                            zoom: VideoProcessor.Zooming.Stretch,
                            eventHandler: (eventArgs) =>
                            {
                                logger.LogDebug($"#{transcode_id} 🎥 Transcoding '{keys.ElitePath}' {eventArgs.Percent}%: {eventArgs.CurrentPosition.TotalMilliseconds} ms");
                                return Task.CompletedTask;
                            },
                            cancellationToken: cancellationToken
                        );

                        logger.LogInformation($"100% 🎥 Transcoding '{keys.ElitePath}' Finished");

                        return new GetMediaResponseWithStream
                        {
                            Media = new MediaDTOV2
                            {
                                MediaType = DisplayElementTypes.Unknown,
                                MediaPath = keys.ElitePath,
                                MediaUUID = MediaUUID
                            },
                            ContentType = "video/mp4",
                            Stream = webFriendlyStream
                        };
                    }
                    finally
                    {
                        // Runs on success, exception or cancellation alike, so a failed transcode
                        // cannot hold a slot.
                        semaphoreSlimVideoTranscode.Release();
                    }
                }
                else if (iSFlash.IsMatch(keys.ElitePath.TrimEnd('"')))
                {
                    // No file is read for Flash. The placeholder shows the requested hash, or
                    // empty text when it is null.
                    return new GetMediaResponseWithStream
                    {
                        Media = new MediaDTOV2
                        {
                            MediaType = DisplayElementTypes.Unknown,
                            MediaPath = keys.ElitePath,
                            MediaUUID = MediaUUID
                        },
                        ContentType = "image/png",
                        Stream = await drawingServiceV2.GenerateTestImageAsync(keys.Rect.Width, keys.Rect.Height, ["Flash Content is disabled:", keys.Hash ?? ""])
                    };
                }
                else if (isWMMF.IsMatch(keys.ElitePath.TrimEnd('"')))
                {
                    // The whole metafile is copied into memory because the renderer takes a byte
                    // array. The source stream is disposed when the method returns.
                    using var stream = await provider.GetReadOnlyStreamAsync(keys.ElitePath, cancellationToken);
                    var msteam_meta_file = new MemoryStream();
                    stream.CopyTo(msteam_meta_file);

                    var bytes = await imageFormatter.WmfToPngAsync(msteam_meta_file.ToArray(), keys.Rect.Width, keys.Rect.Height, cancellationToken);
                    // The rendered PNG bytes are wrapped and passed through ToPngStream again to
                    // produce the response stream.
                    var f = new MemoryStream(bytes);

                    return new GetMediaResponseWithStream
                    {
                        Media = new MediaDTOV2
                        {
                            MediaType = DisplayElementTypes.Unknown,
                            MediaPath = keys.ElitePath,
                            MediaUUID = MediaUUID
                        },
                        ContentType = "image/png",
                        Stream = imageFormatter.ToPngStream(f)
                    };
                }
                else
                {
                    // Everything not matched above is treated as an image, including paths without
                    // the '~' prefix.
                    using var orginalSourceimageStream = await provider.GetReadOnlyStreamAsync(keys.ElitePath, cancellationToken);

                    var stream = imageFormatter.ToPngStream(orginalSourceimageStream);

                    return new GetMediaResponseWithStream
                    {
                        Media = new MediaDTOV2
                        {
                            MediaType = DisplayElementTypes.Unknown,
                            MediaPath = keys.ElitePath,
                            MediaUUID = MediaUUID
                        },
                        ContentType = "image/png",
                        Stream = stream
                    };
                }

            }
        }
    }
}
