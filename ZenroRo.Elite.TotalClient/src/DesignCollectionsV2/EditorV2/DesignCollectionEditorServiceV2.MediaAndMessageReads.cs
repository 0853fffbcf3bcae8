/*
 * Serves media and message data read from stored designs. GetMediaAsync puts a disk cache in front
 * of GetMediaNoCacheAsync: the folder name is a SHA-256 of the media UUID, and each entry holds a
 * stream file plus a JSON metadata file. The scheduled and floor message reads load the design
 * through ReadDesignAsync and map every message of one MessageControl with its media hash. They
 * then return the single message whose key matches the request. Media hashes are kept in an
 * in-memory cache keyed by collection UUID, collection hash and path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using ZenroRo.Core.Tools.Collections;
using ZenroRo.Drawing.Abstractions;
using ZenroRo.Elite.TotalClient.Abstractions.CommonV2;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using ZenroRo.Elite.TotalClient.Abstractions.PersistenceServicesV2;
using ZenroRo.ElitePI.DesignerV2;
using ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;
using ZenroRo.ElitePI.DesignerV2.Abstractions.Storage;
using ZenroRo.ElitePI.DesignerV2.Controls;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;


namespace ZenroRo.Elite.TotalClient.DesignCollectionsV2.EditorV2
{
    internal partial class DesignCollectionEditorServiceV2 : IDesignCollectionEditorServiceV2, ISimpleRefreshEvent, IDisposable
    {
        /// <summary>
        /// Produces the SHA-256 of the UTF-8 bytes as lowercase hex, so any input maps to a
        /// fixed-length name.
        /// </summary>
        private string CalculateSHA256Hash(string input)
        {
            using (SHA256 sha256 = SHA256.Create())
            {
                var hashBytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(input));

                // Convert the hash to a hex code
                var hexString = new StringBuilder();
                foreach (var b in hashBytes)
                {
                    // "x2" writes two lowercase hex digits per byte and keeps the leading zero
                    // (byte 10 becomes "0a"), so the result is always 64 characters.
                    hexString.Append(b.ToString("x2"));
                }

                return hexString.ToString();
            }
        }

        public async Task<GetMediaResponseWithStream> GetMediaAsync(string MediaUUID, CancellationToken cancellationToken)
        {
            if (string.IsNullOrWhiteSpace(MediaUUID)) throw new ArgumentException($"'{nameof(MediaUUID)}' cannot be null or whitespace.", nameof(MediaUUID));
            // Calls for the same MediaUUID run one at a time, so two requests cannot both miss the
            // cache and write the same two files at once. Calls for different UUIDs still run in
            // parallel.
            using (await _GetMediaAsyncLocks.LockAsync(MediaUUID, TimeSpan.FromMinutes(15)))
            {
                // Pruning runs before the lookup, so an entry removed here is simply fetched and
                // rewritten below.
                await pruneTranscodedCache.PruneAsync(null, cancellationToken);
                var keys = Encoders.DecodedMediaUUID(MediaUUID);
                var folder = persistenceService.GetTranscodedItemsStagingPath();
                // Hashing the UUID gives a fixed-length folder name whatever characters the UUID
                // holds. GetSafeFileName then passes '_' as the replacement character.
                var MediaUUIDsafepath = persistenceService.GetSafeFileName(CalculateSHA256Hash(MediaUUID), '_');
                var targetpath_dir = Path.Combine(persistenceService.GetTranscodedItemsStagingPath(), MediaUUIDsafepath);
                var targetpath_stream = Path.Combine(persistenceService.GetTranscodedItemsStagingPath(), MediaUUIDsafepath, "steam.bin");
                var targetpath_json = Path.Combine(persistenceService.GetTranscodedItemsStagingPath(), MediaUUIDsafepath, "data.json");
                try
                {
                    this.TouchDirectory(targetpath_dir);
                    // A hit needs both files. If either is missing, control falls through to a
                    // fresh fetch that recreates both.
                    if (File.Exists(targetpath_stream) && File.Exists(targetpath_json))
                    {
                        var data = JsonSerializer.Deserialize<GetMediaResponseDTO>(File.ReadAllText(targetpath_json), (JsonSerializerOptions?)null);
                        // These checks throw into the catch below, so a data.json without Media or
                        // ContentType is treated as a miss rather than failing the request.
                        ArgumentNullException.ThrowIfNull(data);
                        ArgumentNullException.ThrowIfNull(data.Media);
                        ArgumentNullException.ThrowIfNull(data.ContentType);
                        return new GetMediaResponseWithStream
                        {
                            Media = data.Media,
                            ContentType = data.ContentType,
                            Stream = File.OpenRead(targetpath_stream),
                        };
                    }
                }
                catch (Exception ex)
                {
                    // Any failure reading the cache, including malformed JSON, is only logged, and
                    // the media is then fetched uncached.
                    logger.LogWarning(ex, $"Failed to read cache for {MediaUUID}");
                }

                // This call is outside the try, so errors from the uncached fetch reach the
                // caller.
                var tempresult = await GetMediaNoCacheAsync(MediaUUID, cancellationToken);
                var temp_dto = new GetMediaResponseDTO
                {
                    Media = tempresult.Media,
                    ContentType = tempresult.ContentType,
                };
                var json = JsonSerializer.Serialize(temp_dto);
                using (var outstream = File.Create(targetpath_stream))
                {
                    // CopyTo reads from the stream's current position. The Seek afterwards rewinds
                    // it so the caller reads from the start, which needs a seekable stream.
                    tempresult.Stream.CopyTo(outstream);
                    tempresult.Stream.Seek(0, SeekOrigin.Begin);
                }
                // data.json is written after the stream file. If the first write stops before this
                // point, no data.json exists and the next call counts the entry as a miss.
                using (var jsonstream = File.Create(targetpath_json))
                {
                    jsonstream.Write(Encoding.UTF8.GetBytes(json));
                }
                return tempresult;
            }
        }

        /// <summary>
        /// Strips surrounding quotes, takes the extension and checks the image, video and flash
        /// lists in that order. For example, "\"clip.mp4\"" yields ".mp4". Any exception is logged
        /// and yields Unknown instead of propagating.
        /// </summary>
        private DisplayElementTypes ElitePathToMediaTypeV2(string? elitepath)
        {
            try
            {
                var clean_elitepath = DesignCollectionEditorHelpers.RemoveSurroundingQuotes(elitepath)!;
                var ext = Path.GetExtension(clean_elitepath);
                if (image_exts.Contains(ext)) return DisplayElementTypes.Image;
                if (video_exts.Contains(ext)) return DisplayElementTypes.Video;
                if (flash_exts.Contains(ext)) return DisplayElementTypes.Flash;
                logger.LogDebug($"Unknown extension for {elitepath} '{ext}'");
                return DisplayElementTypes.Unknown;
            }
            catch (Exception ex)
            {
                logger.LogWarning(ex, $"Failed to get extension for {elitepath}");
                return DisplayElementTypes.Unknown;
            }
        }

        /// <summary>
        /// Maps every scheduled message of the addressed control, then filters to the requested
        /// key. A control that is not a MessageControl throws EntityNotFoundException.
        /// </summary>
        public async Task<ScheduledMessageDTOV2> GetScheduledMessageAsync(IDesignControlMessageCompositeKey keys, CancellationToken cancellationToken)
        {
            var temp = await ReadDesignAsync(keys.DesignKey,
                async (design, provider) =>
                {
                    var control = design.Controls[keys.ControlKey.Ordinal];
                    if (control is not MessageControl mc)
                    {
                        throw new EntityNotFoundException<IDesignControlMessageCompositeKey>($"Control {keys.ControlKey} is not a MessageControl");
                    }
                    RectDTO rect = control.Bounds.AsDTO();
                    ScheduledMessage[] sm = [.. mc.ScheduledMessages];
                    // The Select index becomes the message ordinal with MessageTypes.Event, so
                    // keys follow the order of ScheduledMessages: the third message gets ordinal
                    // 2.
                    var mytasks = sm.Select(async (x, i) =>
                    {
                        string? hash = null;
                        if (x.Media != null)
                        {
                            hash = await GetMediaHashCachedAsync(provider, x.Media.Placeholder, keys.DesignKey, cancellationToken);
                            ArgumentNullException.ThrowIfNull(hash);
                        }
                        return MapExtensions.MapScheduledMessage(keys, new MessageKeyDTO(i, MessageTypes.Event), rect, hash, x, mediaNavigationService, eliteDesignToDrawingConverter);
                    }).ToArray();
                    // Hash lookups for all messages run concurrently. Result is read only after
                    // WhenAll, so it does not block.
                    await Task.WhenAll(mytasks);
                    return mytasks.Select(x => x.Result).ToArray();
                }, cancellationToken);

            var temp2 = temp.Where(m => m.MessageKey == keys.MessageKey).ToArray();
            // Single throws if no mapped message matches the key (for example an ordinal past the
            // end or a different message type) or if several match.
            var retVal = temp2.Single();

            return retVal;
        }

        /// <summary>
        /// A non-empty collection hash in the UUID must equal the stored one; otherwise the request
        /// is treated as not found. The read provider is disposed before return, while the loaded
        /// Control object is still handed back.
        /// </summary>
        private async Task<Control> GetByRawControlUUIDAsync(string ControlUUID, CancellationToken cancellationToken)
        {
            var keys = DecodeDesignControlKey(ControlUUID);
            var dto = await designCollectionServiceV2.GetDesignCollectionAsync(keys.DesignKey.DesignCollectionUUID, cancellationToken);
            if (!string.IsNullOrWhiteSpace(keys.DesignKey.DesignCollectionHash))
            {
                if (dto.DesignCollectionHash != keys.DesignKey.DesignCollectionHash)
                {
                    logger.LogWarning("Hash Mismatch " + keys.DesignKey.DesignCollectionHash + " != " + dto.DesignCollectionHash);
                    throw new EntityNotFoundException<DesignCollectionDTOV2>($"{dto.DesignCollectionUUID} has has of {dto.DesignCollectionHash} , but request was for {keys.DesignKey.DesignCollectionHash}");
                }
            }
            using (var filereadprovider = await designCollectionAdvancedServiceV2.GetFileReadProviderAsync(keys.DesignKey.DesignCollectionUUID, cancellationToken))
            {
                Design design = await DesignHelpers.LoadAsync(loggerFactory, filereadprovider, cancellationToken);
                var control = design.Controls[keys.ControlKey.Ordinal];

                return control;
            }
        }

        /// <summary>
        /// Decodes the message key and re-encodes only its design and control part. The method is
        /// not async, so a malformed UUID throws at the call rather than returning a faulted task.
        /// </summary>
        public Task<string> GetControlUUIDFromMessageUUID(string MessageUUID, CancellationToken cancellationToken)
        {
            var temp = Encoders.DecodeDesignControlMessageKey(MessageUUID);
            var temp2 = Encoders.EncodeDesignControlKey(temp);
            return Task.FromResult(temp2);
        }

        public async Task<FloorMessageDTOV2> GetFloorMessageAsync(IDesignControlMessageCompositeKey key, CancellationToken cancellationToken)
        {
            var temp = await ReadDesignAsync(key.DesignKey,
                async (design, provider) =>
                {
                    var control = design.Controls[key.ControlKey.Ordinal];
                    if (control is not MessageControl mc)
                    {
                        throw new EntityNotFoundException<IDesignControlMessageCompositeKey>($"Control {key.ControlKey} is not a MessageControl");
                    }
                    RectDTO rect = control.Bounds.AsDTO();
                    FloorMessage[] sm = [.. mc.FloorMessages];
                    // The index becomes the ordinal with MessageTypes.Floor, and the control's
                    // runtime type goes to the mapper. Otherwise the mapping matches the
                    // scheduled-message path.
                    var mytasks = sm.Select(async (x, i) =>
                        {
                            string? hash = null;
                            if (x.Media != null)
                            {
                                hash = await GetMediaHashCachedAsync(provider, x.Media.Placeholder, key.DesignKey, cancellationToken);
                            }
                            return MapExtensions.MapFloorMessage(key, new MessageKeyDTO(i, MessageTypes.Floor), rect, hash, x, mediaNavigationService, eliteDesignToDrawingConverter, control.GetType());
                        }).ToArray();
                    await Task.WhenAll(mytasks);
                    return mytasks.Select(x => x.Result).ToArray();
                }, cancellationToken);


            // Same key filter as the scheduled read: Single throws when zero or several floor
            // messages match.
            var temp2 = temp.Where(m => m.MessageKey == key.MessageKey).ToArray();
            var retVal = temp2.Single();

            return retVal;
        }

        /// <summary>
        /// Returns "00" when there is no file to hash. Otherwise the hash is fetched once per
        /// (collection UUID, collection hash, path) and then served from the memory cache, so a
        /// changed collection hash starts fresh entries.
        /// </summary>
        private async Task<string> GetMediaHashCachedAsync(IFileReadProvider readProvider, string? elitepath, IDesignKey designKey, CancellationToken cancellationToken)
        {
            if (string.IsNullOrWhiteSpace(elitepath)) return "00";
            // A path that is just a pair of quotes counts as empty.
            if (elitepath == "\"\"") return "00";
            // Live and streamed video name no file, so they have nothing to hash either.
            if (!IniSection.NamesFile(elitepath)) return "00";
            var hash = await cache.GetOrCreateAsync((designKey.DesignCollectionUUID, designKey.DesignCollectionHash, elitepath), async (entry) =>
            {
                try
                {
                    // The caller's read provider is used only when the cache has no entry. Errors
                    // are logged and rethrown to the caller.
                    var temp = await readProvider.GetHashAsync(elitepath, cancellationToken);
                    return temp;
                }
                catch (Exception ex)
                {
                    logger.LogError(ex, "Failed to get hash for " + elitepath);
                    throw;
                }
            });
            // The result is never null: a null hash throws here instead.
            ArgumentNullException.ThrowIfNull(hash);
            return hash;
        }
    }
}
